/*
 * Stand-in for ECGRawx86.dll, the native reader of raw ECG recordings, which can't be had here.
 * It reads one format, the waveform text format (RawFormat.MivoZa = 0): the sample rate, the
 * sample count, the channel count, the comma-separated channel names, then one comma-separated
 * row of values a sample; blank lines are skipped and rows past the sample count are ignored.
 */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <ctype.h>

enum { MivoZa = 0 };

#define MAX_CHANNELS 64

static char chosen[MAX_CHANNELS][32];
static int chosenCount;

static char *trim(char *s)
{
    while (isspace((unsigned char)*s)) s++;
    char *end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1])) *--end = 0;
    return s;
}

/* Splits a comma-separated line in place; returns the count of fields. */
static int split(char *line, char **fields)
{
    int count = 0;
    for (char *field = strtok(line, ","); field != NULL && count < MAX_CHANNELS; field = strtok(NULL, ","))
        fields[count++] = trim(field);
    return count;
}

/* Chooses channels by name, in this order; none chosen: all channels. */
void ECGConfigSignalChannel(const char *signal)
{
    char copy[MAX_CHANNELS * 32];
    char *names[MAX_CHANNELS];
    snprintf(copy, sizeof(copy), "%s", signal ? signal : "");
    chosenCount = split(copy, names);
    for (int i = 0; i < chosenCount; i++) snprintf(chosen[i], sizeof(chosen[i]), "%s", names[i]);
}

void ECGFreeMemory(void *buffer)
{
    free(buffer);
}

double *ECGGetWaveformRawData(int format, const char *filePath, double startTime, double endTime,
    unsigned int *samplingFrequency, unsigned int *dataSize)
{
    *samplingFrequency = 0;
    *dataSize = 0;
    FILE *f = format == MivoZa ? fopen(filePath, "r") : NULL;
    if (f == NULL) return NULL;

    double rate = 0;
    long count = 0, first = 0, last = 0, row = 0;
    int lineNumber = 0, channels = 0, columns[MAX_CHANNELS], columnCount = 0;
    double *values = NULL;
    size_t size = 0;
    char *line = NULL, *end, *fields[MAX_CHANNELS];
    size_t capacity = 0;
    int ok = 1;
    while (ok && getline(&line, &capacity, f) != -1) {
        char *text = trim(line);
        if (*text == 0) continue;
        switch (lineNumber++) {
        case 0:
            rate = strtod(text, &end);
            ok = *end == 0 && rate > 0;
            first = (long)(startTime * rate);
            last = (long)(endTime * rate);
            break;
        case 1:
            count = strtol(text, &end, 10);
            ok = *end == 0;
            break;
        case 2:
            channels = strtol(text, &end, 10);
            ok = *end == 0;
            break;
        case 3: {
            int named = split(text, fields);
            for (int c = 0; c < (chosenCount ? chosenCount : named); c++)
                for (int n = 0; n < named; n++)
                    if (chosenCount == 0 ? n == c : strcmp(fields[n], chosen[c]) == 0) {
                        columns[columnCount++] = n;
                        break;
                    }
            ok = columnCount > 0;
            if (last > count) last = count;
            if (first < 0) first = 0;
            if (ok && last > first) values = malloc((last - first) * columnCount * sizeof(double));
            break;
        }
        default:
            if (row >= count) break;
            if (row >= first && row < last) {
                int read = split(text, fields);
                for (int c = 0; ok && c < columnCount; c++) {
                    ok = columns[c] < read && columns[c] < channels;
                    if (ok) values[size++] = strtod(fields[columns[c]], &end);
                    ok = ok && *end == 0;
                }
            }
            row++;
            break;
        }
    }
    free(line);
    fclose(f);
    if (!ok || lineNumber < 4) {
        free(values);
        return NULL;
    }
    if (values == NULL) values = malloc(sizeof(double));
    *samplingFrequency = (unsigned int)(rate + 0.5);
    *dataSize = size;
    return values;
}
