/* Stand-in for Windows' profile functions (kernel32's GetPrivateProfileString and
 * WritePrivateProfileString) under Mono: built as libkernel32.so beside MovieMakerComponent.dll,
 * it is what ConfigManagement's DllImport("kernel32") finds off Windows. It reads and writes
 * plain ini files: "[section]" lines and "key=value" lines, names matched without regard to case. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

enum { OTHER, SECTION, ENTRY };

static char *unix_path(const char *file)
{
    char *path = strdup(file), *p;
    for (p = path; *p; p++)
        if (*p == '\\')
            *p = '/';
    return path;
}

/* The whole file as a string, or NULL when it can't be read. */
static char *read_file(const char *file)
{
    char *path = unix_path(file), *text = NULL;
    FILE *f = fopen(path, "rb");
    free(path);
    if (f)
    {
        long size;
        fseek(f, 0, SEEK_END);
        size = ftell(f);
        rewind(f);
        text = malloc(size + 1);
        text[fread(text, 1, size, f)] = '\0';
        fclose(f);
    }
    return text;
}

static void trim(const char **start, const char **end)
{
    while (*start < *end && isspace((unsigned char) **start))
        (*start)++;
    while (*end > *start && isspace((unsigned char) (*end)[-1]))
        (*end)--;
}

static int same_name(const char *start, const char *end, const char *name)
{
    size_t length = strlen(name);
    return (size_t) (end - start) == length && strncasecmp(start, name, length) == 0;
}

/* Tells a section line from a key line, giving the span of the section's or key's name and of
 * the key's value. */
static int parse_line(const char *line, const char *end, const char **name, const char **name_end,
                      const char **value, const char **value_end)
{
    const char *mark;
    trim(&line, &end);
    if (line < end && *line == '[')
    {
        if (!(mark = memchr(line, ']', end - line)))
            return OTHER;
        *name = line + 1;
        *name_end = mark;
        trim(name, name_end);
        return SECTION;
    }
    if (!(mark = memchr(line, '=', end - line)))
        return OTHER;
    *name = line;
    *name_end = mark;
    trim(name, name_end);
    *value = mark + 1;
    *value_end = end;
    trim(value, value_end);
    return ENTRY;
}

static const char *line_end(const char *line)
{
    return line + strcspn(line, "\r\n");
}

static const char *next_line(const char *end)
{
    return end + strspn(end, "\r\n");
}

int GetPrivateProfileString(const char *section, const char *key, const char *defaultValue,
                            char *result, int size, const char *file)
{
    char *text = read_file(file);
    const char *line = text ? text : "", *found = defaultValue, *found_end = found + strlen(found);
    int in_section = 0, length = 0;
    for (; *line; line = next_line(line_end(line)))
    {
        const char *end = line_end(line), *name, *name_end, *value, *value_end;
        int kind = parse_line(line, end, &name, &name_end, &value, &value_end);
        if (kind == SECTION)
            in_section = same_name(name, name_end, section);
        else if (kind == ENTRY && in_section && same_name(name, name_end, key))
        {
            found = value;
            found_end = value_end;
            break;
        }
    }
    if (size > 0)
    {
        length = found_end - found < size - 1 ? (int) (found_end - found) : size - 1;
        memcpy(result, found, length);
        result[length] = '\0';
    }
    free(text);
    return length;
}

int WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file)
{
    char *text = read_file(file), *path = unix_path(file);
    const char *all = text ? text : "", *line, *start = NULL, *stop = NULL;
    int in_section = 0, written = 0;
    FILE *f;
    /* start..stop is the key's line to replace, or, where they meet, the end of the section's
     * last line, after which the key is added. */
    for (line = all; *line; line = next_line(line_end(line)))
    {
        const char *end = line_end(line), *name, *name_end, *old, *old_end;
        int kind = parse_line(line, end, &name, &name_end, &old, &old_end);
        if (kind == SECTION)
        {
            if (in_section)
                break;
            in_section = same_name(name, name_end, section);
        }
        else if (kind == ENTRY && in_section && same_name(name, name_end, key))
        {
            start = line;
            stop = end;
            break;
        }
        if (in_section && kind != OTHER)
            start = stop = end;
    }
    f = fopen(path, "wb");
    free(path);
    if (f)
    {
        if (!start)
        {
            size_t length = strlen(all);
            fputs(all, f);
            if (length > 0 && all[length - 1] != '\n')
                fputs("\n", f);
            fprintf(f, "[%s]\n%s=%s\n", section, key, value);
        }
        else
        {
            fwrite(all, 1, start - all, f);
            fprintf(f, start == stop ? "\n%s=%s" : "%s=%s", key, value);
            fputs(stop, f);
        }
        written = fclose(f) == 0;
    }
    free(text);
    return written;
}
