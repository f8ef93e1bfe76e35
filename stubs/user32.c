/* Stand-in for Windows' user32.dll, for Mono on Linux: the calls that CCWin makes, doing the work
 * on the X server through Xlib. Mono resolves DllImport("user32.dll") to libuser32.so beside the
 * assembly; src/CCWin.csproj builds it with gcc where the OS is not Windows. Window handles are X
 * window ids. X has no disabled flag, so CWP_SKIPDISABLED skips nothing. */
#include <X11/Xlib.h>
#include <X11/cursorfont.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <sys/select.h>

typedef struct { int32_t x, y; } POINT;
typedef struct { int32_t left, top, right, bottom; } RECT;
typedef struct { uint32_t cbSize, flags; uintptr_t hCursor; POINT ptScreenPos; } CURSORINFO;
typedef struct { POINT pt; uint32_t mouseData, flags, time; uintptr_t dwExtraInfo; } MSLLHOOKSTRUCT;
typedef intptr_t (*HOOKPROC)(int code, uintptr_t wParam, intptr_t lParam);

#define CWP_SKIPINVISIBLE 1
#define WH_MOUSE_LL 14
#define WM_MOUSEMOVE 0x200
#define WM_MOUSEWHEEL 0x20A
/* Down messages of X buttons 1 (left), 2 (middle) and 3 (right); each up message is one more. */
static const uintptr_t down_message[] = { 0, 0x201, 0x207, 0x204 };

/* The connection for the calls made on the caller's (UI) thread. */
static Display *display;

static Display *dpy(void)
{
    if (!display) display = XOpenDisplay(NULL);
    return display;
}

uintptr_t GetDesktopWindow(void)
{
    return dpy() ? DefaultRootWindow(display) : 0;
}

/* pt is in the parent's client coordinates. Returns the topmost child that holds it, the parent
 * when none does, and 0 when the point is outside the parent. */
uintptr_t ChildWindowFromPointEx(uintptr_t parent, POINT pt, uint32_t flags)
{
    Window root, up, *kids, found = parent;
    unsigned int n;
    XWindowAttributes a;
    if (!dpy() || !XGetWindowAttributes(display, parent, &a)) return 0;
    if (pt.x < 0 || pt.y < 0 || pt.x >= a.width || pt.y >= a.height) return 0;
    if (!XQueryTree(display, parent, &root, &up, &kids, &n)) return 0;
    while (n-- > 0) /* XQueryTree lists the children bottom to top. */
    {
        if (!XGetWindowAttributes(display, kids[n], &a)) continue;
        if ((flags & CWP_SKIPINVISIBLE) && a.map_state != IsViewable) continue;
        if (pt.x >= a.x && pt.y >= a.y && pt.x < a.x + a.width + 2 * a.border_width
            && pt.y < a.y + a.height + 2 * a.border_width)
        {
            found = kids[n];
            break;
        }
    }
    if (kids) XFree(kids);
    return found;
}

int ScreenToClient(uintptr_t window, POINT *p)
{
    Window child;
    return dpy() && XTranslateCoordinates(display, DefaultRootWindow(display), window, p->x, p->y,
                                          &p->x, &p->y, &child);
}

int GetWindowRect(uintptr_t window, RECT *r)
{
    XWindowAttributes a;
    Window child;
    int x, y;
    if (!dpy() || !XGetWindowAttributes(display, window, &a)
        || !XTranslateCoordinates(display, window, DefaultRootWindow(display), 0, 0, &x, &y, &child))
        return 0;
    r->left = x - a.border_width;
    r->top = y - a.border_width;
    r->right = x + a.width + a.border_width;
    r->bottom = y + a.height + a.border_width;
    return 1;
}

/* hCursor is the X cursor of the standard arrow. */
int GetCursorInfo(CURSORINFO *ci)
{
    static Cursor arrow;
    Window root, child;
    int wx, wy;
    unsigned int mask;
    if (!dpy()) return 0;
    if (!arrow) arrow = XCreateFontCursor(display, XC_left_ptr);
    ci->flags = 1; /* CURSOR_SHOWING */
    ci->hCursor = arrow;
    return XQueryPointer(display, DefaultRootWindow(display), &root, &child,
                         &ci->ptScreenPos.x, &ci->ptScreenPos.y, &wx, &wy, &mask);
}

/* A low-level mouse hook runs on a thread of its own with its own connection. Presses come from a
 * synchronous passive grab on the root window and are replayed only after the hook returns, so
 * the hook sees each press before any window does; moves and releases are polled. */
struct hook { HOOKPROC proc; Display *display; volatile int stop; };
/* Only one grab of every button on the root window can stand at a time. */
static pthread_mutex_t grab_lock = PTHREAD_MUTEX_INITIALIZER;

static void call(struct hook *h, uintptr_t message, int x, int y)
{
    MSLLHOOKSTRUCT s = { { x, y }, 0, 0, 0, 0 };
    h->proc(0, message, (intptr_t)&s);
}

static void *run(void *arg)
{
    struct hook *h = arg;
    Display *d = h->display;
    Window root = DefaultRootWindow(d), r, c;
    int x, y, lastx, lasty, wx, wy, b;
    unsigned int mask, down = 0;
    pthread_mutex_lock(&grab_lock);
    XGrabButton(d, AnyButton, AnyModifier, root, False, ButtonPressMask, GrabModeSync, GrabModeAsync,
                None, None);
    XQueryPointer(d, root, &r, &c, &lastx, &lasty, &wx, &wy, &mask);
    while (!h->stop)
    {
        fd_set fds;
        struct timeval wait = { 0, 10000 };
        while (XPending(d))
        {
            XEvent e;
            XNextEvent(d, &e);
            if (e.type != ButtonPress) continue;
            b = e.xbutton.button;
            if (b <= 3) down |= 1u << b;
            call(h, b <= 3 ? down_message[b] : WM_MOUSEWHEEL, e.xbutton.x_root, e.xbutton.y_root);
            XAllowEvents(d, ReplayPointer, CurrentTime);
            XFlush(d);
        }
        XQueryPointer(d, root, &r, &c, &x, &y, &wx, &wy, &mask);
        if (x != lastx || y != lasty) call(h, WM_MOUSEMOVE, lastx = x, lasty = y);
        for (b = 1; b <= 3; b++)
            if ((down & (1u << b)) && !(mask & (Button1Mask << (b - 1))))
            {
                down &= ~(1u << b);
                call(h, down_message[b] + 1, x, y);
            }
        FD_ZERO(&fds);
        FD_SET(ConnectionNumber(d), &fds);
        select(ConnectionNumber(d) + 1, &fds, NULL, NULL, &wait);
    }
    XUngrabButton(d, AnyButton, AnyModifier, root);
    XCloseDisplay(d);
    pthread_mutex_unlock(&grab_lock);
    free(h);
    return NULL;
}

uintptr_t SetWindowsHookEx(int id, HOOKPROC proc, uintptr_t module, uint32_t thread_id)
{
    pthread_t t;
    struct hook *h;
    if (id != WH_MOUSE_LL || !(h = calloc(1, sizeof *h))) return 0;
    h->proc = proc;
    if (!(h->display = XOpenDisplay(NULL)) || pthread_create(&t, NULL, run, h))
    {
        if (h->display) XCloseDisplay(h->display);
        free(h);
        return 0;
    }
    pthread_detach(t);
    return (uintptr_t)h;
}

/* Does not wait for the hook's thread, which may be waiting for the caller's thread. */
int UnhookWindowsHookEx(uintptr_t hook)
{
    ((struct hook *)hook)->stop = 1;
    return 1;
}

intptr_t CallNextHookEx(uintptr_t hook, int code, uintptr_t wParam, intptr_t lParam)
{
    return 0;
}
