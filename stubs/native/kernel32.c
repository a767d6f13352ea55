/* Stand-in for the Windows KERNEL32.DLL functions the project imports: reading sections and
   values of an INI file (GetPrivateProfileSection, GetPrivateProfileString). Strings are
   UTF-16 (uint16_t), as the .NET marshaller passes them for CharSet.Unicode. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <ctype.h>

static char *to_utf8(const uint16_t *s)
{
    size_t n = 0, i = 0;
    while (s[n]) n++;
    char *out = malloc(n * 3 + 1), *p = out;
    for (; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) { c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00); }
        if (c < 0x80) *p++ = (char)c;
        else if (c < 0x800) { *p++ = 0xC0 | (c >> 6); *p++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *p++ = 0xE0 | (c >> 12); *p++ = 0x80 | ((c >> 6) & 0x3F); *p++ = 0x80 | (c & 0x3F); }
        else { *p++ = 0xF0 | (c >> 18); *p++ = 0x80 | ((c >> 12) & 0x3F); *p++ = 0x80 | ((c >> 6) & 0x3F); *p++ = 0x80 | (c & 0x3F); }
    }
    *p = 0;
    return out;
}

static char *trim(char *s)
{
    char *e;
    while (*s && isspace((unsigned char)*s)) s++;
    e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1])) *--e = 0;
    return s;
}

/* Calls line() for every non-blank line of the named section; stops when it returns non-zero. */
static void for_section(const uint16_t *file, const uint16_t *section, int (*line)(char *, void *), void *ctx)
{
    char *path = to_utf8(file), *name = to_utf8(section), buf[4096];
    FILE *f = fopen(path, "rb");
    int inside = 0;
    if (f) {
        while (fgets(buf, sizeof buf, f)) {
            char *l = trim(buf);
            if (*l == '[') {
                char *end = strchr(l, ']');
                if (end) *end = 0;
                inside = strcasecmp(trim(l + 1), name) == 0;
            } else if (inside && *l && line(l, ctx)) {
                break;
            }
        }
        fclose(f);
    }
    free(path);
    free(name);
}

struct sink { uint16_t *out; uint32_t size, used; };

static int copy_line(char *l, void *ctx)
{
    struct sink *s = ctx;
    for (; *l && s->used + 2 < s->size; l++) s->out[s->used++] = (unsigned char)*l;
    if (s->used + 2 < s->size) s->out[s->used++] = 0;
    return 0;
}

uint32_t GetPrivateProfileSection(const uint16_t *app, uint16_t *ret, uint32_t size, const uint16_t *file)
{
    struct sink s = { ret, size, 0 };
    if (size < 2) return 0;
    for_section(file, app, copy_line, &s);
    ret[s.used] = 0;
    ret[s.used + 1] = 0;
    return s.used;
}

struct lookup { const char *key; char *value; };

static int find_key(char *l, void *ctx)
{
    struct lookup *k = ctx;
    char *eq = strchr(l, '=');
    if (!eq) return 0;
    *eq = 0;
    if (strcasecmp(trim(l), k->key) != 0) return 0;
    k->value = strdup(trim(eq + 1));
    return 1;
}

uint32_t GetPrivateProfileString(const uint16_t *app, const uint16_t *key, const uint16_t *def, uint16_t *ret, uint32_t size, const uint16_t *file)
{
    struct lookup k = { NULL, NULL };
    uint32_t n = 0;
    char *keyname = to_utf8(key);
    k.key = keyname;
    if (size == 0) return 0;
    for_section(file, app, find_key, &k);
    if (k.value) {
        for (; k.value[n] && n + 1 < size; n++) ret[n] = (unsigned char)k.value[n];
    } else if (def) {
        for (; def[n] && n + 1 < size; n++) ret[n] = def[n];
    }
    ret[n] = 0;
    free(k.value);
    free(keyname);
    return n;
}
