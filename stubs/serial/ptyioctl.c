/* Stand-in for a serial device's modem lines, loaded with LD_PRELOAD: Linux pseudo-terminals refuse
 * TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC, on which Mono's SerialPort.Open fails. For a
 * pseudo-terminal (such as the /dev/ttyUSB0 that stubs/standins links) this answers those four and
 * keeps the lines' state as a device's lines would: the device asserts CD, DSR and CTS, which the
 * program cannot change, and DTR and RTS are what the program last set. Every other call goes to the real ioctl. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

#define OUTPUT_LINES (TIOCM_DTR | TIOCM_RTS)

static int lines = TIOCM_CAR | TIOCM_DSR | TIOCM_CTS;

/* Unix98 pseudo-terminal slaves have the majors 136 to 143. */
static int is_pty(int fd)
{
    struct stat st;
    return fstat(fd, &st) == 0 && S_ISCHR(st.st_mode) && major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143;
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    va_start(args, request);
    void *arg = va_arg(args, void *);
    va_end(args);

    if ((request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC) && is_pty(fd)) {
        int *value = arg;
        switch (request) {
        case TIOCMGET: *value = lines; break;
        case TIOCMSET: lines = (lines & ~OUTPUT_LINES) | (*value & OUTPUT_LINES); break;
        case TIOCMBIS: lines |= *value & OUTPUT_LINES; break;
        case TIOCMBIC: lines &= ~(*value & OUTPUT_LINES); break;
        }
        return 0;
    }
    if (!real_ioctl)
        real_ioctl = dlsym(RTLD_NEXT, "ioctl");
    return real_ioctl(fd, request, arg);
}
