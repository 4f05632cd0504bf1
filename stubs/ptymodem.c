/* Stand-in for a datalogger's modem lines: an LD_PRELOAD library. A pseudo-terminal has no
 * modem lines and refuses TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC with ENOTTY, which Mono's
 * SerialPort.Open treats as an error. Only then do those four calls succeed here (TIOCMGET
 * reports no lines set); every other call goes to the real ioctl unchanged. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stddef.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, void *);
	va_list args;
	void *arg;
	int result;

	va_start(args, request);
	arg = va_arg(args, void *);
	va_end(args);
	if (real_ioctl == NULL)
		real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
	result = real_ioctl(fd, request, arg);
	if (result == -1 && errno == ENOTTY)
	{
		switch (request)
		{
		case TIOCMGET:
			*(int *)arg = 0;
			return 0;
		case TIOCMSET:
		case TIOCMBIS:
		case TIOCMBIC:
			return 0;
		}
	}
	return result;
}
