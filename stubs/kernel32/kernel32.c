/*
 * Stand-in for the two INI profile calls of Windows' kernel32 that IniOperation declares, built as
 * libkernel32.so on non-Windows only (Mono loads it from beside KGEDIT.dll). Windows keeps its own.
 * Lines are "[section]" and "key=value"; names match regardless of case; values are trimmed.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static char *read_file(const char *path, long *len)
{
	FILE *f = fopen(path, "rb");
	if (!f)
		return NULL;
	fseek(f, 0, SEEK_END);
	*len = ftell(f);
	fseek(f, 0, SEEK_SET);
	char *buf = malloc(*len + 1);
	*len = (long)fread(buf, 1, *len, f);
	buf[*len] = 0;
	fclose(f);
	return buf;
}

static void trim(const char **s, const char **e)
{
	while (*s < *e && isspace((unsigned char)**s))
		(*s)++;
	while (*e > *s && isspace((unsigned char)(*e)[-1]))
		(*e)--;
}

static int same(const char *s, const char *e, const char *name)
{
	trim(&s, &e);
	return (size_t)(e - s) == strlen(name) && strncasecmp(s, name, e - s) == 0;
}

/*
 * Returns the start of key's line under [section], with *eol just past that line, or NULL.
 * *at is where a missing key goes: after the section's last non-empty line, or NULL when the
 * section is missing.
 */
static const char *find(const char *buf, const char *section, const char *key, const char **at, const char **eol)
{
	int in = 0;
	*at = NULL;
	for (const char *line = buf; *line; line = *eol) {
		const char *end = strchr(line, '\n');
		*eol = end ? end + 1 : line + strlen(line);
		const char *s = line, *e = *eol;
		trim(&s, &e);
		if (s == e)
			continue;
		if (*s == '[') {
			const char *close = memchr(s, ']', e - s);
			in = close && same(s + 1, close, section);
			if (in)
				*at = *eol;
		} else if (in) {
			const char *eq = memchr(s, '=', e - s);
			if (eq && same(s, eq, key))
				return line;
			*at = *eol;
		}
	}
	return NULL;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret, int size, const char *path)
{
	long len = 0;
	char *buf = read_file(path, &len);
	const char *at, *eol, *line = buf ? find(buf, section, key, &at, &eol) : NULL;
	const char *s = def, *e = def + strlen(def);
	if (line) {
		s = memchr(line, '=', eol - line) + 1;
		e = eol;
		trim(&s, &e);
	}
	int n = e - s < size - 1 ? (int)(e - s) : size - 1;
	memcpy(ret, s, n);
	ret[n] = 0;
	free(buf);
	return n;
}

long WritePrivateProfileString(const char *section, const char *key, const char *val, const char *path)
{
	long len = 0;
	char *buf = read_file(path, &len);
	if (!buf)
		buf = calloc(1, 1);
	const char *at, *eol, *line = find(buf, section, key, &at, &eol);
	const char *cut = line ? line : at ? at : buf + len;
	const char *rest = line ? eol : cut;
	FILE *f = fopen(path, "wb");
	if (!f) {
		free(buf);
		return 0;
	}
	fwrite(buf, 1, cut - buf, f);
	if (cut > buf && cut[-1] != '\n')
		fputc('\n', f);
	if (!line && !at)
		fprintf(f, "[%s]\n", section);
	fprintf(f, "%s=%s\n", key, val);
	fwrite(rest, 1, buf + len - rest, f);
	fclose(f);
	free(buf);
	return 1;
}
