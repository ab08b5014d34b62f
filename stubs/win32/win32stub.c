/*
 * Stand-in for the Windows API (user32, kernel32, gdi32) that the program imports through
 * DllImport, for running under Mono where those DLLs do not exist. Mono's dllmap entries in the
 * parts' .config files point the imports here.
 *
 * It answers as an empty native list view and status bar would (no items, no next item, no
 * rectangles), draws nothing, and never writes through a pointer it is given. Counters, message
 * numbers, atoms and the environment do their real work.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define WM_USER				0x0400
#define LVM_FIRST			0x1000
#define LVM_GETNEXTITEM		(LVM_FIRST + 12)
#define LVM_INSERTCOLUMNW	(LVM_FIRST + 97)
#define HDM_ORDERTOINDEX	(0x1200 + 15)

static int64_t now_ns(void)
{
	struct timespec ts;
	clock_gettime(CLOCK_MONOTONIC, &ts);
	return (int64_t)ts.tv_sec * 1000000000 + ts.tv_nsec;
}

/* user32 */

int SendMessage(void *hWnd, int msg, int wParam, intptr_t lParam)
{
	switch (msg) {
	case LVM_GETNEXTITEM:	return -1;		/* no (further) selected item */
	case LVM_INSERTCOLUMNW:	return wParam;	/* the column goes where it was asked */
	case HDM_ORDERTOINDEX:	return wParam;	/* columns stay in creation order */
	default:				return 0;		/* no item, no rectangle, no header */
	}
}

int InvalidateRect(void *hWnd, void *pRect, int bErase)		{ return 1; }
int GetWindowRect(void *hWnd, void *pRect)					{ return 0; }
int GetUpdateRect(void *hWnd, void *pRect, int bErase)		{ return 0; }
unsigned SetWindowLong(void *hWnd, int nIndex, unsigned v)	{ return 0; }
unsigned GetWindowLong(void *hWnd, int nIndex)				{ return 0; }

/* A distinct number from 0xC000 up for each distinct name, the same number for the same name. */
#define MAX_NAMES 256
static uint16_t *messageNames[MAX_NAMES];
static int messageCount;

static size_t wlen(const uint16_t *s)
{
	size_t n = 0;
	while (s[n]) n++;
	return n;
}

int RegisterWindowMessageW(const uint16_t *name)
{
	size_t n = wlen(name);
	for (int i = 0; i < messageCount; i++) {
		if (wlen(messageNames[i]) == n && memcmp(messageNames[i], name, n * 2) == 0)
			return 0xC000 + i;
	}
	if (messageCount == MAX_NAMES)
		return 0;
	messageNames[messageCount] = malloc((n + 1) * 2);
	memcpy(messageNames[messageCount], name, (n + 1) * 2);
	return 0xC000 + messageCount++;
}

/* kernel32 */

static char *atomNames[MAX_NAMES];

unsigned short GlobalAddAtomA(const char *name)
{
	for (int i = 0; i < MAX_NAMES; i++) {
		if (atomNames[i] && strcmp(atomNames[i], name) == 0)
			return 0xC000 + i;
	}
	for (int i = 0; i < MAX_NAMES; i++) {
		if (!atomNames[i]) {
			atomNames[i] = strdup(name);
			return 0xC000 + i;
		}
	}
	return 0;
}

unsigned GlobalGetAtomNameA(unsigned short atom, char *buf, int size)	{ return 0; }

unsigned short GlobalDeleteAtom(unsigned short atom)
{
	int i = atom - 0xC000;
	if (i >= 0 && i < MAX_NAMES && atomNames[i]) {
		free(atomNames[i]);
		atomNames[i] = NULL;
	}
	return 0;
}

unsigned GetTickCount(void)
{
	return (unsigned)(now_ns() / 1000000);
}

int SetEnvironmentVariable(const char *name, const char *value)
{
	return (value ? setenv(name, value, 1) : unsetenv(name)) == 0;
}

int QueryPerformanceCounter(int64_t *count)
{
	*count = now_ns();
	return 1;
}

int QueryPerformanceFrequency(int64_t *freq)
{
	*freq = 1000000000;
	return 1;
}

int CloseHandle(void *h)			{ return 1; }
int DisconnectNamedPipe(void *h)	{ return 1; }

/* gdi32: nothing is drawn */

int MoveToEx(void *hdc, int x, int y, void *result)	{ return 1; }
int LineTo(void *hdc, int x, int y)					{ return 1; }
