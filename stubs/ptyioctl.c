/* Stand-in for a serial port's modem-control lines on a pseudo-terminal. Preloaded with LD_PRELOAD, it answers
   TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC with success (TIOCMGET: no lines set) where the real ioctl refuses
   them with ENOTTY, as Linux pseudo-terminals do, so that Mono's SerialPort.Open works on the encoder stand-in. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*RealIoctl)(int, unsigned long, void *);
    va_list Args;
    va_start(Args, request);
    void *Arg = va_arg(Args, void *);
    va_end(Args);

    if (!RealIoctl) RealIoctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    int Result = RealIoctl(fd, request, Arg);
    if ((Result == -1) && (errno == ENOTTY)
        && ((request == TIOCMGET) || (request == TIOCMSET) || (request == TIOCMBIS) || (request == TIOCMBIC)))
    {
        if (request == TIOCMGET) *(int *)Arg = 0;       // No lines set
        return 0;
    }
    return Result;
}
