/*
 * Stand-in for a UART's modem lines, for the serial channel on a pty (socat pty pair).
 * Loaded with LD_PRELOAD. Mono's SerialPort.Open sets RTS and DTR through the modem-line
 * ioctls, which a pty refuses ("Inappropriate ioctl for device"). Here TIOCMGET, TIOCMSET,
 * TIOCMBIS and TIOCMBIC succeed on a terminal that refuses them, as they do on a UART: the
 * lines are kept per process, set and cleared as asked, and read back. Every other call goes
 * to the C library.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

static int modem_lines;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);

    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    int result = real_ioctl(fd, request, arg);
    int error = errno;
    if (result != -1 || (error != ENOTTY && error != EINVAL) || !isatty(fd)) {
        errno = error;
        return result;
    }

    switch (request) {
    case TIOCMGET: *(int *)arg = modem_lines; return 0;
    case TIOCMSET: modem_lines = *(int *)arg; return 0;
    case TIOCMBIS: modem_lines |= *(int *)arg; return 0;
    case TIOCMBIC: modem_lines &= ~*(int *)arg; return 0;
    default: errno = error; return result;
    }
}
