/* Stands in for the modem lines (DTR, RTS, CTS, ...) of a serial port when the port is a
 * pseudo-terminal, which has none: Mono's SerialPort.Open sets DTR/RTS and fails there with
 * "Inappropriate ioctl for device". Preloaded (LD_PRELOAD=out/modemlines.so), it passes every
 * ioctl on and answers TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC itself only where the device refuses
 * them, keeping the bits in memory; real serial ports are not affected. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int bits = TIOCM_DSR | TIOCM_CTS | TIOCM_CD;

int ioctl(int fd, unsigned long request, ...)
{
	static int (*next)(int, unsigned long, void *);
	va_list args;
	va_start(args, request);
	void *arg = va_arg(args, void *);
	va_end(args);
	if (!next)
		next = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
	int result = next(fd, request, arg);
	if (result == 0 || errno != ENOTTY)
		return result;
	int *value = arg;
	switch (request) {
	case TIOCMGET: *value = bits; return 0;
	case TIOCMSET: bits = *value; return 0;
	case TIOCMBIS: bits |= *value; return 0;
	case TIOCMBIC: bits &= ~*value; return 0;
	}
	return result;
}
