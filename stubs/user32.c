/*
 * Stand-in for Windows' user32.dll, which does not exist here: a plain table of windows, each
 * with a class name, its first child and its next sibling, holding the window trees that the
 * Internet Explorer stand-in (stubs/SHDocVw.cs) makes. It gives the window functions that
 * FormMain calls, and PrintWindow hands the drawing to the callback that the stand-in registers.
 * Built with gcc into libuser32.so; WEBCapture.exe.config maps user32.dll to it.
 */
#include <stdint.h>
#include <string.h>

#define GW_HWNDNEXT 2
#define GW_CHILD 5
#define MAX_WINDOWS 4096

struct window {
	intptr_t child;
	intptr_t next;
	char class_name[64];
};

typedef void (*print_callback)(intptr_t hwnd, void *hdc);

static struct window windows[MAX_WINDOWS + 1];
static intptr_t window_count;
static print_callback print;

static struct window *find(intptr_t hwnd)
{
	return hwnd > 0 && hwnd <= window_count ? &windows[hwnd] : NULL;
}

/* Makes a window of the class as the last child of parent (0: a top-level window). */
intptr_t CreateStubWindow(intptr_t parent, const char *class_name)
{
	if (window_count == MAX_WINDOWS)
		return 0;
	intptr_t hwnd = ++window_count;
	strncpy(windows[hwnd].class_name, class_name, sizeof windows[hwnd].class_name - 1);
	if (find(parent)) {
		intptr_t *link = &windows[parent].child;
		while (*link)
			link = &windows[*link].next;
		*link = hwnd;
	}
	return hwnd;
}

void SetPrintCallback(print_callback callback)
{
	print = callback;
}

intptr_t GetWindow(intptr_t hwnd, int command)
{
	struct window *w = find(hwnd);
	if (!w)
		return 0;
	if (command == GW_CHILD)
		return w->child;
	if (command == GW_HWNDNEXT)
		return w->next;
	return 0;
}

int GetClassName(int hwnd, char *buffer, int size)
{
	struct window *w = find(hwnd);
	if (size <= 0)
		return 0;
	strncpy(buffer, w ? w->class_name : "", size - 1);
	buffer[size - 1] = 0;
	return strlen(buffer);
}

intptr_t FindWindowEx(intptr_t parent, intptr_t after, const char *class_name, const char *title)
{
	struct window *w = find(parent);
	intptr_t hwnd = after ? GetWindow(after, GW_HWNDNEXT) : w ? w->child : 0;
	for (; hwnd; hwnd = windows[hwnd].next)
		if (!class_name || strcmp(windows[hwnd].class_name, class_name) == 0)
			return hwnd;
	return 0;
}

int PrintWindow(intptr_t hwnd, void *hdc, unsigned int flags)
{
	if (!print || !find(hwnd))
		return 0;
	print(hwnd, hdc);
	return 1;
}
