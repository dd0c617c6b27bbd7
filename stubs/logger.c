/* Stand-in for the temperature and humidity data logger (a device), shared by the USB HID and
 * BLE dongle stand-ins. Its state lives in a small text file, LOGGER_STATE (default
 * /tmp/logger.state), one key=value a line:
 *   name=Room 1              logger name, at most 16 bytes
 *   model=171C               model tag answered to the model probe
 *   interval=60              seconds between stored records
 *   start=2026-12-18 08:00:00  local time of the first stored record
 *   recording=1              1 while recording; 0 after a stop, with
 *   stop=2026-12-18 09:00:00 the time recording stopped
 *   temp=23.45               current temperature, degrees C
 *   hum=56.78                current relative humidity, %
 *   addr=B4:4E:2C:32:5A:0C   BLE address
 * The records stored follow from start, interval and now (or stop): one at start, then one each
 * interval. Record i reads temp + 0.1 * (i % 10) and hum. Every reply is 3F, the count of
 * meaningful bytes that follow, then those bytes. */
#include "logger.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <math.h>

struct state {
    char name[17], model[5], addr[18];
    long interval;
    time_t start, stop;
    int recording;
    double temp, hum;
};

static const char *state_path(void)
{
    const char *p = getenv("LOGGER_STATE");
    return p && *p ? p : "/tmp/logger.state";
}

static time_t parse_time(const char *s)
{
    struct tm tm;
    memset(&tm, 0, sizeof tm);
    if (sscanf(s, "%d-%d-%d %d:%d:%d", &tm.tm_year, &tm.tm_mon, &tm.tm_mday, &tm.tm_hour, &tm.tm_min, &tm.tm_sec) != 6)
        return 0;
    tm.tm_year -= 1900;
    tm.tm_mon -= 1;
    tm.tm_isdst = -1;
    return mktime(&tm);
}

static void format_time(time_t t, char *out)
{
    strftime(out, 20, "%Y-%m-%d %H:%M:%S", localtime(&t));
}

static int load(struct state *s)
{
    char line[256];
    FILE *f = fopen(state_path(), "r");
    if (!f)
        return 0;
    memset(s, 0, sizeof *s);
    strcpy(s->model, "171C");
    strcpy(s->addr, "B4:4E:2C:32:5A:0C");
    s->interval = 60;
    s->start = time(NULL);
    s->recording = 1;
    s->temp = 25;
    s->hum = 50;
    while (fgets(line, sizeof line, f)) {
        char *v = strchr(line, '=');
        if (!v)
            continue;
        *v++ = 0;
        v[strcspn(v, "\r\n")] = 0;
        if (!strcmp(line, "name")) snprintf(s->name, sizeof s->name, "%s", v);
        else if (!strcmp(line, "model")) snprintf(s->model, sizeof s->model, "%s", v);
        else if (!strcmp(line, "addr")) snprintf(s->addr, sizeof s->addr, "%s", v);
        else if (!strcmp(line, "interval")) s->interval = atol(v);
        else if (!strcmp(line, "start")) s->start = parse_time(v);
        else if (!strcmp(line, "stop")) s->stop = parse_time(v);
        else if (!strcmp(line, "recording")) s->recording = atoi(v);
        else if (!strcmp(line, "temp")) s->temp = atof(v);
        else if (!strcmp(line, "hum")) s->hum = atof(v);
    }
    fclose(f);
    if (s->interval < 1)
        s->interval = 1;
    return 1;
}

static void save(const struct state *s)
{
    char start[20], stop[20];
    FILE *f = fopen(state_path(), "w");
    if (!f)
        return;
    format_time(s->start, start);
    format_time(s->stop, stop);
    fprintf(f, "name=%s\nmodel=%s\ninterval=%ld\nstart=%s\nrecording=%d\n", s->name, s->model, s->interval, start, s->recording);
    if (!s->recording)
        fprintf(f, "stop=%s\n", stop);
    fprintf(f, "temp=%.2f\nhum=%.2f\naddr=%s\n", s->temp, s->hum, s->addr);
    fclose(f);
}

static long record_count(const struct state *s)
{
    time_t end = s->recording ? time(NULL) : s->stop;
    return end < s->start ? 0 : (long)((end - s->start) / s->interval) + 1;
}

static void put16(unsigned char *p, int v)
{
    p[0] = v & 0xff;
    p[1] = (v >> 8) & 0xff;
}

int logger_present(void)
{
    struct state s;
    return load(&s);
}

int logger_address(unsigned char addr[6])
{
    struct state s;
    unsigned int b[6];
    int i;
    if (!load(&s) || sscanf(s.addr, "%x:%x:%x:%x:%x:%x", &b[5], &b[4], &b[3], &b[2], &b[1], &b[0]) != 6)
        return 0;
    for (i = 0; i < 6; i++)
        addr[i] = b[i];
    return 1;
}

/* Records from..to-1 into packet p: 3F, then 0x3E for a full packet of 15 or 4 + 4 x count for a
 * short one, 00 00, the records; the packet is sent as long as its length byte + 2. */
static int records_packet(const struct state *s, long from, long to, unsigned char *p)
{
    long i;
    memset(p, 0, 64);
    p[0] = 0x3f;
    p[1] = to - from == 15 ? 0x3e : 4 + 4 * (to - from);
    for (i = from; i < to; i++) {
        unsigned char *r = p + 4 + 4 * (i - from);
        put16(r, (int)lround(s->temp * 100) + (int)(i % 10) * 10);
        put16(r + 2, (int)lround(s->hum * 100));
    }
    return p[1] + 2;
}

static void stop_recording(struct state *s)
{
    if (s->recording) {
        s->recording = 0;
        s->stop = time(NULL);
        save(s);
    }
}

void logger_command(const unsigned char *cmd, int len, logger_emit emit, void *ctx)
{
    struct state s;
    unsigned char p[64];
    struct tm tm;
    long n, count;

    if (len < 2 || cmd[0] != 1 || !load(&s))
        return;
    memset(p, 0, sizeof p);
    p[0] = 0x3f;
    switch (cmd[1]) {
    case 0x30: /* model: tag at bytes 6-9 */
        p[1] = 8;
        p[2] = 1;
        p[3] = 0x30;
        memcpy(p + 6, s.model, 4);
        emit(p, 10, ctx);
        return;
    case 0x22: /* name: 16 bytes at byte 10, NUL padded */
        p[1] = 24;
        p[2] = 1;
        p[3] = 0x22;
        memcpy(p + 10, s.name, strlen(s.name));
        emit(p, 26, ctx);
        return;
    case 0x06: /* live reading: temperature and humidity at bytes 4-7 */
        p[1] = 7;
        put16(p + 4, (int)lround(s.temp * 100));
        put16(p + 6, (int)lround(s.hum * 100));
        emit(p, 9, ctx);
        return;
    case 0x05: /* stop recording */
        stop_recording(&s);
        p[1] = 3;
        p[4] = 5;
        emit(p, 5, ctx);
        return;
    case 0x04: /* header: count, interval, first record's time */
        count = record_count(&s);
        localtime_r(&s.start, &tm);
        p[1] = 31;
        put16(p + 4, count & 0xffff);
        put16(p + 6, count >> 16);
        put16(p + 8, (int)s.interval);
        p[10] = tm.tm_year - 100;
        p[11] = tm.tm_mon + 1;
        p[12] = tm.tm_mday;
        p[13] = tm.tm_hour;
        p[14] = tm.tm_min;
        p[15] = tm.tm_sec;
        emit(p, 33, ctx);
        return;
    case 0x02: /* download packet n (1-based): 15 records; past the end 3F 03 00 00 A1 */
        n = len >= 4 ? cmd[2] | cmd[3] << 8 : 0;
        count = record_count(&s);
        if (n < 1 || (n - 1) * 15 >= count) {
            p[1] = 3;
            p[4] = 0xa1;
            emit(p, 5, ctx);
            return;
        }
        emit(p, records_packet(&s, (n - 1) * 15, n * 15 < count ? n * 15 : count, p), ctx);
        return;
    case 0x07: /* stop recording and send every packet, then the stop reply */
        count = record_count(&s);
        stop_recording(&s);
        for (n = 0; n < count; n += 15)
            emit(p, records_packet(&s, n, n + 15 < count ? n + 15 : count, p), ctx);
        memset(p, 0, sizeof p);
        p[0] = 0x3f;
        p[1] = 3;
        p[4] = 5;
        emit(p, 5, ctx);
        return;
    case 0x03: /* settings: name, interval, start; recording starts again */
        if (len < 26)
            return;
        memcpy(s.name, cmd + 2, 16);
        s.name[16] = 0;
        s.interval = cmd[18] | cmd[19] << 8;
        memset(&tm, 0, sizeof tm);
        tm.tm_year = cmd[20] + 100;
        tm.tm_mon = cmd[21] - 1;
        tm.tm_mday = cmd[22];
        tm.tm_hour = cmd[23];
        tm.tm_min = cmd[24];
        tm.tm_sec = cmd[25];
        tm.tm_isdst = -1;
        s.start = mktime(&tm);
        s.recording = 1;
        save(&s);
        p[1] = 3;
        p[4] = 3;
        emit(p, 5, ctx);
        return;
    }
}
