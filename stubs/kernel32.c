/*
 * Stand-in for the kernel32.DLL calls that the GEM assembly imports and that this machine can't
 * have: the three profile (ini file) calls do the real work, and SetSystemTime stands in for the
 * machine's clock without ever changing it. LANNONIX.GEM.dll.config maps kernel32.DLL here.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define LINE_MAX_LEN 4096

/* The path with every '\' turned into '/', as Windows accepts both. */
static char *UnixPath(const char *path)
{
    char *copy = strdup(path ? path : "");
    for (char *p = copy; *p; p++)
        if (*p == '\\')
            *p = '/';
    return copy;
}

static char *Trim(char *text)
{
    while (isspace((unsigned char)*text))
        text++;
    char *end = text + strlen(text);
    while (end > text && isspace((unsigned char)end[-1]))
        *--end = '\0';
    return text;
}

/* Copies the value of section/key into value (LINE_MAX_LEN bytes); returns 0 when not found. */
static int FindValue(const char *section, const char *key, const char *fileName, char *value)
{
    char *path = UnixPath(fileName);
    FILE *file = fopen(path, "r");
    free(path);
    if (file == NULL || section == NULL || key == NULL)
    {
        if (file)
            fclose(file);
        return 0;
    }
    char line[LINE_MAX_LEN];
    int inSection = 0, found = 0;
    while (!found && fgets(line, sizeof line, file))
    {
        char *text = Trim(line);
        if (*text == '[')
        {
            char *close = strchr(text, ']');
            if (close)
                *close = '\0';
            inSection = strcasecmp(Trim(text + 1), section) == 0;
        }
        else if (inSection && *text != ';')
        {
            char *equal = strchr(text, '=');
            if (equal == NULL)
                continue;
            *equal = '\0';
            if (strcasecmp(Trim(text), key) == 0)
            {
                strcpy(value, Trim(equal + 1));
                found = 1;
            }
        }
    }
    fclose(file);
    return found;
}

int GetPrivateProfileString(const char *section, const char *key, const char *defaultValue,
                            char *returned, int size, const char *fileName)
{
    char value[LINE_MAX_LEN];
    if (!FindValue(section, key, fileName, value))
        snprintf(value, sizeof value, "%s", defaultValue ? defaultValue : "");
    if (returned == NULL || size <= 0)
        return 0;
    snprintf(returned, (size_t)size, "%s", value);
    return (int)strlen(returned);
}

int GetPrivateProfileInt(const char *section, const char *key, int defaultValue, const char *fileName)
{
    char value[LINE_MAX_LEN];
    if (!FindValue(section, key, fileName, value))
        return defaultValue;
    return (int)strtol(value, NULL, 10);
}

/* Creates the file, the section or the key, or replaces the key's value. */
long long WritePrivateProfileString(const char *section, const char *key, const char *value,
                                    const char *fileName)
{
    if (section == NULL || key == NULL || value == NULL)
        return 0;
    char *path = UnixPath(fileName);
    FILE *file = fopen(path, "r");
    size_t length = 0;
    char *text = NULL;
    if (file)
    {
        fseek(file, 0, SEEK_END);
        length = (size_t)ftell(file);
        rewind(file);
        text = malloc(length + 1);
        length = fread(text, 1, length, file);
        fclose(file);
    }
    else
        text = malloc(1);
    text[length] = '\0';

    file = fopen(path, "w");
    free(path);
    if (file == NULL)
    {
        free(text);
        return 0;
    }
    int inSection = 0, sectionSeen = 0, written = 0;
    for (char *line = text; *line; )
    {
        char *next = strchr(line, '\n');
        size_t lineLength = next ? (size_t)(next - line + 1) : strlen(line);
        char copy[LINE_MAX_LEN];
        snprintf(copy, sizeof copy, "%.*s", (int)lineLength, line);
        char *trimmed = Trim(copy);
        if (*trimmed == '[')
        {
            if (inSection && !written)
            {
                fprintf(file, "%s=%s\n", key, value);
                written = 1;
            }
            char *close = strchr(trimmed, ']');
            if (close)
                *close = '\0';
            inSection = strcasecmp(Trim(trimmed + 1), section) == 0;
            sectionSeen |= inSection;
        }
        else if (inSection && !written && strchr(trimmed, '='))
        {
            *strchr(trimmed, '=') = '\0';
            if (strcasecmp(Trim(trimmed), key) == 0)
            {
                fprintf(file, "%s=%s\n", key, value);
                written = 1;
                line += lineLength;
                continue;
            }
        }
        fwrite(line, 1, lineLength, file);
        if (next == NULL && lineLength > 0)
            fputc('\n', file);
        line += lineLength;
    }
    if (!sectionSeen)
        fprintf(file, "[%s]\n", section);
    if (!written)
        fprintf(file, "%s=%s\n", key, value);
    fclose(file);
    free(text);
    return 1;
}

/* The machine's clock is not this program's to set: the time stays as it is, and 0 says so. */
unsigned int SetSystemTime(const void *systemTime)
{
    (void)systemTime;
    return 0;
}
