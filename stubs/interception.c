/* A stand-in for the Interception keyboard driver, a device these machines lack; see README. */
#include <fcntl.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef struct { unsigned short code, state; unsigned int information; } stroke;
typedef struct { int (*take)(int); int device; FILE *input, *output; stroke pending; } context;

context *interception_create_context(void)
{
    context *c = calloc(1, sizeof *c);
    char *in = getenv("INTERCEPTION_INPUT"), *out = getenv("INTERCEPTION_OUTPUT");
    c->input = in ? fopen(in, "r") : stdin;
    c->output = out ? fopen(out, "w") : stdout;
    fcntl(fileno(c->input), F_SETFL, O_NONBLOCK);
    return c;
}

void interception_destroy_context(context *c)
{
    fclose(c->input);
    fclose(c->output);
    free(c);
}

void interception_set_filter(context *c, int (*take)(int), unsigned short filter)
{
    c->take = filter ? take : NULL;
}

int interception_send(context *c, int device, stroke *s, unsigned int n)
{
    for (unsigned int i = 0; i < n; i++) fprintf(c->output, "%d %u %u\n", device, s[i].code, s[i].state);
    fflush(c->output);
    return n;
}

int interception_wait_with_timeout(context *c, unsigned int milliseconds)
{
    char line[64];
    while (fgets(line, sizeof line, c->input)) {
        if (sscanf(line, "%d %hu %hu", &c->device, &c->pending.code, &c->pending.state) < 3) continue;
        if (c->take && c->take(c->device)) return c->device;
        interception_send(c, c->device, &c->pending, 1);
    }
    clearerr(c->input);
    usleep(milliseconds * 1000);
    return 0;
}

int interception_receive(context *c, int device, stroke *s, unsigned int n)
{
    *s = c->pending;
    return n > 0 && device == c->device;
}

unsigned int interception_get_hardware_id(context *c, int device, unsigned short *out, unsigned int size)
{
    char *id = getenv("INTERCEPTION_KEYBOARDS");
    unsigned int n = 0;
    for (int d = 1; id && d < device; d++) id = (id = strchr(id, ',')) ? id + 1 : NULL;
    for (; id && id[n] && id[n] != ',' && 2 * n + 2 <= size; n++) out[n] = id[n];
    return 2 * n;
}
