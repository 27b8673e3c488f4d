/* Part of the stand-in for the Checker on a serial port (stubs/Checker): preloaded into the
 * program (LD_PRELOAD), it lets the modem-line ioctls succeed on a pty, which has no RTS/DTR
 * lines, so that Mono's SerialPort.Open works on the stand-in's pty. Other calls are untouched. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

int ioctl(int fd, unsigned long req, ...)
{
    static int (*real)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, req);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real)
        real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int r = real(fd, req, arg);
    if (r < 0 && errno == ENOTTY && isatty(fd) && (req == TIOCMBIS || req == TIOCMBIC || req == TIOCMGET || req == TIOCMSET)) {
        if (req == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return r;
}
