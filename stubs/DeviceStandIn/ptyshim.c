/* LD_PRELOAD shim for the device stand-in (stubs/DeviceStandIn): a pseudo-terminal has no modem
   lines, so ioctl TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC fails with ENOTTY and Mono's SerialPort.Open()
   throws. This lets those calls succeed on a terminal and keeps the lines per fd. A pty has no
   parity either and drops PARENB, so glibc's tcsetattr fails with EINVAL once the settings already
   match what the pty kept (e.g. the second open at Odd parity); tcsetattr therefore asks a
   terminal without modem lines for no parity. Nothing else changes. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <termios.h>
#include <unistd.h>

static int lines[1024];
static int (*real_ioctl)(int, unsigned long, ...);

int ioctl(int fd, unsigned long req, ...)
{
    va_list ap;
    va_start(ap, req);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int r = real_ioctl(fd, req, arg);
    if (r < 0 && (errno == ENOTTY || errno == EINVAL) && fd >= 0 && fd < 1024 && isatty(fd))
    {
        int *bits = (int *)arg;
        switch (req)
        {
        case TIOCMGET: *bits = lines[fd] | TIOCM_CTS | TIOCM_DSR | TIOCM_CAR; return 0;
        case TIOCMSET: lines[fd] = *bits; return 0;
        case TIOCMBIS: lines[fd] |= *bits; return 0;
        case TIOCMBIC: lines[fd] &= ~*bits; return 0;
        }
    }
    return r;
}

int tcsetattr(int fd, int act, const struct termios *t)
{
    static int (*real)(int, int, const struct termios *);
    struct termios c = *t;
    int bits;
    if (!real)
        real = (int (*)(int, int, const struct termios *))dlsym(RTLD_NEXT, "tcsetattr");
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    if (real_ioctl(fd, TIOCMGET, &bits) < 0 && errno == ENOTTY)
        c.c_cflag &= ~(PARENB | PARODD);
    return real(fd, act, &c);
}
