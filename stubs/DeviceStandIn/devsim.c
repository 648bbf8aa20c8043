/* Device stand-in for a Thermalert T4.0 unit, as 002_StingrayFirmwareUpdateAPI and
   003_ThermalertFWUpdate talk to it (no real unit here). It opens a pseudo-terminal, links it under
   the names given with --link (e.g. /dev/ttyUSB9 for SerialPort.GetPortNames, or ./COM5), and
   answers, each request once it is complete and in one write:
     - plain text at 9600 baud, CR LF ended: ?XU, XRA, XR, @BUR, anything else "*Syntax Error";
     - HART (--kind hart, 1200 baud): FF.. 02 80 A1|A2 LEN data XOR; A1 carries the same text
       commands, A2 the flash steps 00 handshake, 01 erase, 02 program blocks, 03 complete;
     - the analog board's downloader (07 0E N D1..DN CS: sync 08, E, W, R), reached with the FTDI
       CBUS pins (2-wire, 115200), @BUR (6/12-wire, 38400) or a bare 08 (4-wire, 9600);
     - the main board's KL16 bootloader (6/12-wire, 9600): FC hook-up/sync, I, E, W, Q, CRC-16.
   The flash of the analog board and of the main board live in <image>-analog.bin and
   <image>-main.bin (mapped files, kept between runs, erased = FF).
   Usage: devsim --kind 2wire|612wire|4wire|hart [--link PATH]... [--image PREFIX] [--ftdi N]
          [--model TEXT] [--analog-rev R] [--main-rev R] [--chip NAME] [--ack-limit N] [--silent]
          [--hart-gap MS] [--refuse-every N]
   --hart-gap MS sends each HART answer MS ms late and its last three bytes MS ms after the rest;
   --refuse-every N answers every Nth HART program block that arrives with counter 0000, unwritten.
   --ftdi N writes ./FTD2XX.pins ("COM<N>") for the FTD2XX.dll stand-in (libFTD2XX.so) and follows
   the pin changes it appends there. Prints "ready <pty>" when it listens. */
#define _XOPEN_SOURCE 600
#define _DEFAULT_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>
#include <sys/select.h>
#include <sys/stat.h>
#include <termios.h>
#include <unistd.h>

enum kind { TWOWIRE, SIXTWELVE, FOURWIRE, HART };
enum mode { NORMAL, ADUC, KL };

#define ANALOG_SIZE 0x20000u
#define KL_START 0x00004000u
#define KL_END 0x0000FFFFu
#define KL_ERASE 1024u
#define KL_WRITE 128u

static enum kind kind = FOURWIRE;
static enum mode mode = NORMAL;
static const char *links[8];
static int nlinks;
static char model[64], analog_rev[32] = "1.00.00.01", main_rev[32] = "2.00.00.01", chip[32] = "ADuCM361";
static const char *pin_path;
static long ack_limit = -1;
static long hart_gap, refuse_every, blocks;
static int silent;
static int master = -1;
static unsigned char *analog, *mainflash;
static unsigned char buf[4096];
static size_t len;

static void quit(int sig)
{
    (void)sig;
    for (int i = 0; i < nlinks; i++)
        unlink(links[i]);
    if (pin_path)
        unlink(pin_path);
    _exit(0);
}

static unsigned char *map_image(const char *prefix, const char *suffix, size_t size)
{
    char path[4096];
    snprintf(path, sizeof path, "%s%s", prefix, suffix);
    int fd = open(path, O_RDWR | O_CREAT, 0644);
    off_t old = lseek(fd, 0, SEEK_END);
    if (fd < 0 || ftruncate(fd, size) < 0)
    {
        perror(path);
        exit(1);
    }
    unsigned char *p = mmap(NULL, size, PROT_READ | PROT_WRITE, MAP_SHARED, fd, 0);
    if (old < (off_t)size)
        memset(p + old, 0xFF, size - old);
    close(fd);
    return p;
}

static void reply(const void *data, size_t n)
{
    if (!silent)
        (void)!write(master, data, n);
}

static int baud_is(int slave, speed_t want)
{
    struct termios t;
    return tcgetattr(slave, &t) == 0 && cfgetospeed(&t) == want;
}

/* Consumes n bytes from the front of the receive buffer. */
static void consume(size_t n)
{
    memmove(buf, buf + n, len - n);
    len -= n;
}

/* Text command table shared by the plain link and HART A1 frames; the answer has no CR LF. */
static void text_answer(const char *cmd, char *out, size_t size)
{
    if (!strcmp(cmd, "?XU"))
        snprintf(out, size, "!XU%s", model);
    else if (!strcmp(cmd, "XRA"))
        snprintf(out, size, "!XRA%s", analog_rev);
    else if (!strcmp(cmd, "XR") && kind == SIXTWELVE)
        snprintf(out, size, "!XR%s", main_rev);
    else if (!strcmp(cmd, "@BUR") && kind == SIXTWELVE)
    {
        snprintf(out, size, "@BURT");
        mode = ADUC;
    }
    else
        snprintf(out, size, "*Syntax Error");
}

static int ack_allowed(void)
{
    return ack_limit < 0 || ack_limit-- > 0;
}

static void aduc_id(void)
{
    char id[25];
    snprintf(id, sizeof id, "%-16.16s%-6s\r\n", chip, "v1.0");
    reply(id, 24);
}

static void erase_analog(unsigned long addr, unsigned pages)
{
    unsigned long end = pages ? addr + pages * 512ul : ANALOG_SIZE;
    for (; addr < end && addr < ANALOG_SIZE; addr++)
        analog[addr] = 0xFF;
}

static void write_flash(unsigned char *flash, unsigned long size, unsigned long addr, const unsigned char *d, size_t n)
{
    for (size_t i = 0; i < n && addr + i < size; i++)
        flash[addr + i] &= d[i]; /* flash bits only clear; a block must be erased first */
}

static unsigned long be32(const unsigned char *p)
{
    return (unsigned long)p[0] << 24 | (unsigned long)p[1] << 16 | p[2] << 8 | p[3];
}

/* Analog board downloader packets. Returns 0 while the packet is incomplete. */
static int aduc_step(void)
{
    if (buf[0] == 0x08)
    {
        consume(1);
        aduc_id();
        return 1;
    }
    if (buf[0] != 0x07 || (len > 1 && buf[1] != 0x0E))
    {
        consume(1);
        return 1;
    }
    if (len < 3 || len < (size_t)buf[2] + 4)
        return 0;
    size_t n = buf[2];
    unsigned char sum = 0, *d = buf + 3, ack = 0x06, nak = 0x07;
    for (size_t i = 2; i < n + 4; i++)
        sum += buf[i];
    if (sum != 0 || n < 5)
        reply(&nak, 1);
    else if (d[0] == 'E')
    {
        erase_analog(be32(d + 1), n > 5 ? d[5] : 0);
        reply(&ack, 1);
    }
    else if (d[0] == 'W')
    {
        if (ack_allowed())
        {
            write_flash(analog, ANALOG_SIZE, be32(d + 1), d + 5, n - 5);
            reply(&ack, 1);
        }
    }
    else if (d[0] == 'R')
    {
        reply(&ack, 1);
        mode = NORMAL;
    }
    else
        reply(&nak, 1);
    consume(n + 4);
    return 1;
}

static unsigned short crc16(const unsigned char *p, size_t n)
{
    unsigned short crc = 0xFFFF;
    while (n--)
    {
        crc ^= (unsigned short)(*p++ << 8);
        for (int b = 0; b < 8; b++)
            crc = crc & 0x8000 ? (unsigned short)(crc << 1 ^ 0x1021) : (unsigned short)(crc << 1);
    }
    return crc;
}

static int crc_ok(const unsigned char *p, size_t n)
{
    unsigned short c = crc16(p, n);
    return p[n] == c >> 8 && p[n + 1] == (c & 0xFF);
}

static void kl_ack(void)
{
    unsigned char a[3] = { 0xFC };
    unsigned short c = crc16(a, 1);
    a[1] = c >> 8;
    a[2] = c & 0xFF;
    reply(a, 3);
}

static void put32(unsigned char *p, unsigned long v)
{
    p[0] = v >> 24;
    p[1] = v >> 16;
    p[2] = v >> 8;
    p[3] = v;
}

/* Main board (KL16) bootloader. Returns 0 while the request is incomplete. */
static int kl_step(void)
{
    size_t need;
    switch (buf[0])
    {
    case 0xFC: consume(1); reply("\xFC", 1); return 1;
    case 'I':
    {
        unsigned char info[37] = { 0x02 };
        put32(info + 3, 1);
        put32(info + 7, KL_START);
        put32(info + 11, KL_END);
        put32(info + 15, KL_START);
        put32(info + 19, 0);
        put32(info + 23, KL_ERASE);
        put32(info + 27, KL_WRITE);
        memcpy(info + 31, "KL16Z", 6);
        consume(1);
        reply(info, sizeof info);
        return 1;
    }
    case 'E': need = 7; break;
    case 'Q': need = 3; break;
    case 'W': need = len >= 6 ? 8 + (size_t)buf[5] : 8; break;
    default: consume(1); return 1;
    }
    if (len < need)
        return 0;
    if (crc_ok(buf, need - 2))
    {
        unsigned long a = be32(buf + 1);
        if (buf[0] == 'E' && a >= KL_START && a <= KL_END)
        {
            memset(mainflash + (a - KL_START) / KL_ERASE * KL_ERASE, 0xFF, KL_ERASE);
            kl_ack();
        }
        else if (buf[0] == 'W' && a >= KL_START && a + buf[5] - 1 <= KL_END)
        {
            if (ack_allowed())
            {
                write_flash(mainflash, KL_END - KL_START + 1, a - KL_START, buf + 6, buf[5]);
                kl_ack();
            }
        }
        else if (buf[0] == 'Q')
        {
            kl_ack();
            mode = NORMAL;
        }
    }
    consume(need);
    return 1;
}

/* Sends a HART answer frame: FF x5 06 80 cmd LEN data XOR (+ CR LF for text). */
static void hart_reply(unsigned char cmd, const unsigned char *data, size_t n, int text)
{
    unsigned char f[300] = { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x06, 0x80, cmd, (unsigned char)n };
    unsigned char x = 0;
    memcpy(f + 9, data, n);
    for (size_t i = 5; i < 9 + n; i++)
        x ^= f[i];
    f[9 + n] = x;
    memcpy(f + 10 + n, "\r\n", 2);
    size_t total = 10 + n + (text ? 2 : 0);
    if (hart_gap > 0)
    {
        usleep(hart_gap * 1000);
        reply(f, total - 3);
        usleep(hart_gap * 1000);
        reply(f + total - 3, 3);
        return;
    }
    reply(f, total);
}

static void hart_flash(const unsigned char *d, size_t n)
{
    unsigned char r[3] = { 0, 0, d[0] };
    if (d[0] == 0x01 && n >= 6)
        erase_analog(be32(d + 1), d[5]);
    else if (d[0] == 0x02 && n >= 7)
    {
        r[0] = d[1];
        r[1] = d[2];
        if (d[1] || d[2])
        {
            if (refuse_every > 0 && ++blocks % refuse_every == 0)
            {
                r[0] = r[1] = 0;
                hart_reply(0xA2, r, 3, 0);
                return;
            }
            if (!ack_allowed())
                return;
            write_flash(analog, ANALOG_SIZE, be32(d + 3), d + 7, n - 7);
        }
    }
    else if (d[0] > 0x03)
        return;
    hart_reply(0xA2, r, 3, 0);
}

/* HART frames. Returns 0 while the frame is incomplete. */
static int hart_step(void)
{
    if (buf[0] == 0xFF)
    {
        consume(1);
        return 1;
    }
    if (buf[0] != 0x02)
    {
        consume(1);
        return 1;
    }
    if (len < 5 || len < (size_t)buf[3] + 5)
        return 0;
    size_t n = buf[3];
    unsigned char x = 0;
    for (size_t i = 0; i < n + 5; i++)
        x ^= buf[i];
    if (x == 0 && buf[1] == 0x80 && buf[2] == 0xA1)
    {
        char cmd[256], out[256];
        memcpy(cmd, buf + 4, n);
        cmd[n] = 0;
        text_answer(cmd, out, sizeof out);
        hart_reply(0xA1, (unsigned char *)out, strlen(out), 1);
    }
    else if (x == 0 && buf[1] == 0x80 && buf[2] == 0xA2 && n > 0)
        hart_flash(buf + 4, n);
    consume(n + 5);
    return 1;
}

/* Plain text line (or the bytes that switch a serial unit into a boot loader). */
static int text_step(void)
{
    if (buf[0] == 0x08 && kind == FOURWIRE)
    {
        mode = ADUC;
        return 1;
    }
    if (buf[0] == 0xFC && kind == SIXTWELVE)
    {
        mode = KL;
        return 1;
    }
    unsigned char *cr = memchr(buf, '\r', len);
    if (!cr)
        return 0;
    char cmd[256], out[300];
    size_t n = (size_t)(cr - buf) < 255 ? (size_t)(cr - buf) : 255;
    memcpy(cmd, buf, n);
    cmd[n] = 0;
    consume(cr - buf + 1 < (long)len && cr[1] == '\n' ? cr - buf + 2 : cr - buf + 1);
    if (n == 0)
        return 1;
    text_answer(cmd, out, sizeof out - 2);
    strcat(out, "\r\n");
    reply(out, strlen(out));
    return 1;
}

/* Follows the CBUS pins the FTD2XX stand-in appends: a rising edge of CBUS2 resets the analog
   chip, which starts its downloader if CBUS3 is low then. */
static void follow_pins(void)
{
    static long offset = -1;
    static int cbus2 = 1;
    FILE *f = pin_path ? fopen(pin_path, "r") : NULL;
    char line[64];
    if (!f)
        return;
    if (offset < 0)
    {
        if (!fgets(line, sizeof line, f))
            line[0] = 0;
        offset = ftell(f);
    }
    fseek(f, offset, SEEK_SET);
    unsigned mask, bitmode;
    while (fgets(line, sizeof line, f) && sscanf(line, "%x %x", &mask, &bitmode) == 2)
    {
        offset = ftell(f);
        int out = mask >> 4, val = mask & out & 0x0F;
        int c2 = (out & 4) ? (val & 4) != 0 : 1, c3 = (out & 8) ? (val & 8) != 0 : 1;
        if (bitmode == 0x20 && c2 && !cbus2)
            mode = c3 ? NORMAL : ADUC;
        cbus2 = c2;
    }
    fclose(f);
}

int main(int argc, char **argv)
{
    const char *image = "devsim", *ftdi = NULL, *kinds[] = { "2wire", "612wire", "4wire", "hart" };
    const char digits[] = "0136";
    int k = -1;
    for (int i = 1; i + 1 < argc || (i < argc && !strcmp(argv[i], "--silent")); i += 2)
    {
        const char *o = argv[i], *v = argv[i + 1];
        if (!strcmp(o, "--silent")) { silent = 1; i--; }
        else if (!strcmp(o, "--kind")) for (k = 3; k >= 0 && strcmp(v, kinds[k]); k--) ;
        else if (!strcmp(o, "--link") && nlinks < 8) links[nlinks++] = v;
        else if (!strcmp(o, "--image")) image = v;
        else if (!strcmp(o, "--ftdi")) ftdi = v;
        else if (!strcmp(o, "--model")) snprintf(model, sizeof model, "%s", v);
        else if (!strcmp(o, "--analog-rev")) snprintf(analog_rev, sizeof analog_rev, "%s", v);
        else if (!strcmp(o, "--main-rev")) snprintf(main_rev, sizeof main_rev, "%s", v);
        else if (!strcmp(o, "--chip")) snprintf(chip, sizeof chip, "%s", v);
        else if (!strcmp(o, "--ack-limit")) ack_limit = atol(v);
        else if (!strcmp(o, "--hart-gap")) hart_gap = atol(v);
        else if (!strcmp(o, "--refuse-every")) refuse_every = atol(v);
    }
    if (k < 0)
    {
        fprintf(stderr, "usage: devsim --kind 2wire|612wire|4wire|hart [--link PATH]... [--image PREFIX]\n"
                        "  [--ftdi N] [--model TEXT] [--analog-rev R] [--main-rev R] [--chip NAME] [--ack-limit N] [--silent]\n"
                        "  [--hart-gap MS] [--refuse-every N]\n");
        return 2;
    }
    kind = (enum kind)k;
    if (!model[0])
        snprintf(model, sizeof model, "T40-LT-10C-F1-%c", digits[k]);
    analog = map_image(image, "-analog.bin", ANALOG_SIZE);
    mainflash = map_image(image, "-main.bin", KL_END - KL_START + 1);

    master = posix_openpt(O_RDWR | O_NOCTTY);
    if (master < 0 || grantpt(master) < 0 || unlockpt(master) < 0)
    {
        perror("pty");
        return 1;
    }
    const char *pts = ptsname(master);
    int slave = open(pts, O_RDWR | O_NOCTTY); /* kept open: the master then never sees EIO */
    struct termios t;
    tcgetattr(slave, &t);
    cfmakeraw(&t);
    cfsetspeed(&t, B9600);
    tcsetattr(slave, TCSANOW, &t);
    signal(SIGTERM, quit);
    signal(SIGINT, quit);
    signal(SIGHUP, quit);
    for (int i = 0; i < nlinks; i++)
    {
        unlink(links[i]);
        if (symlink(pts, links[i]) < 0)
        {
            perror(links[i]);
            quit(0);
        }
    }
    if (ftdi)
    {
        pin_path = "FTD2XX.pins";
        FILE *f = fopen(pin_path, "w");
        fprintf(f, "COM%s\n", ftdi);
        fclose(f);
    }
    struct stat st;
    int watch_stdin = fstat(0, &st) == 0 && S_ISFIFO(st.st_mode);
    printf("ready %s\n", pts);
    fflush(stdout);

    for (;;)
    {
        fd_set rd;
        struct timeval tv = { 0, 20000 };
        FD_ZERO(&rd);
        FD_SET(master, &rd);
        if (watch_stdin)
            FD_SET(0, &rd);
        if (select(master + 1, &rd, NULL, NULL, &tv) < 0)
            continue;
        follow_pins();
        char c;
        if (watch_stdin && FD_ISSET(0, &rd) && read(0, &c, 1) <= 0)
            quit(0); /* the starter (a pipe on stdin) went away */
        if (!FD_ISSET(master, &rd))
            continue;
        ssize_t n = read(master, buf + len, sizeof buf - len);
        if (n <= 0)
            continue;
        len += n;
        /* A unit understands only bytes sent at its current baud; others are line noise. */
        speed_t want = kind == HART ? B1200 : mode != ADUC ? B9600
                     : kind == TWOWIRE ? B115200 : kind == SIXTWELVE ? B38400 : B9600;
        if (!baud_is(slave, want))
        {
            len = 0;
            continue;
        }
        while (len > 0)
        {
            int done = kind == HART ? hart_step() : mode == ADUC ? aduc_step() : mode == KL ? kl_step() : text_step();
            if (!done)
                break;
        }
        if (len == sizeof buf)
            len = 0;
    }
}
