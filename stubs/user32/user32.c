/* Stand-in for the three user32.dll window calls of TMountForm (GetWindowRect, GetWindow, SetWindowPos),
   done over the X server with Xlib; built as libuser32.so beside MountProc.exe for Mono off Windows. */
#include <X11/Xlib.h>
#include <stdint.h>

#define SWP_NOSIZE 0x0001
#define SWP_NOACTIVATE 0x0010
#define GW_HWNDPREV 3

typedef struct { int Left, Top, Right, Bottom; } RECT;

static Display *dpy;
static XErrorHandler next_handler;
static int failed;

/* An X error on this connection (a window that is gone, say) fails the call; others go on to Mono's handler. */
static int on_error(Display *d, XErrorEvent *e)
{
    if (d != dpy)
        return next_handler(d, e);
    failed = 1;
    return 0;
}

static Display *display(void)
{
    if (!dpy && (dpy = XOpenDisplay(NULL)))
        next_handler = XSetErrorHandler(on_error);
    return dpy;
}

/* The child of the root window that holds w, or the root window itself. */
static Window top_level(Window w)
{
    Window root, parent, *children;
    unsigned int n;
    while (XQueryTree(dpy, w, &root, &parent, &children, &n)) {
        if (children)
            XFree(children);
        if (parent == root || parent == None)
            break;
        w = parent;
    }
    return w;
}

int GetWindowRect(intptr_t hwnd, RECT *rect)
{
    XWindowAttributes a;
    Window child;
    int x, y;
    if (!display() || !XGetWindowAttributes(dpy, hwnd, &a)
        || !XTranslateCoordinates(dpy, hwnd, a.root, 0, 0, &x, &y, &child))
        return 0;
    rect->Left = x;
    rect->Top = y;
    rect->Right = x + a.width;
    rect->Bottom = y + a.height;
    return 1;
}

/* GW_HWNDPREV: the top-level window directly above hwnd's in the stacking order, else 0. */
intptr_t GetWindow(intptr_t hwnd, int flag)
{
    Window root, parent, *children, top, above = 0;
    unsigned int n, i;
    if (flag != GW_HWNDPREV || !display()
        || !XQueryTree(dpy, DefaultRootWindow(dpy), &root, &parent, &children, &n))
        return 0;
    top = top_level(hwnd);
    for (i = 0; i + 1 < n; i++)
        if (children[i] == top)
            above = children[i + 1];
    if (children)
        XFree(children);
    return above;
}

/* Moves (and unless SWP_NOSIZE resizes) hwnd's top-level window and stacks it directly below
   insert_after, or on top for 0; stacking stays as it is when insert_after is that window.
   Unless SWP_NOACTIVATE it also takes the keyboard focus. */
int SetWindowPos(intptr_t hwnd, int insert_after, int x, int y, int cx, int cy, int flags)
{
    XWindowChanges c;
    unsigned int mask = CWX | CWY;
    Window top;
    if (!display())
        return 0;
    top = top_level(hwnd);
    c.x = x;
    c.y = y;
    if (!(flags & SWP_NOSIZE)) {
        c.width = cx;
        c.height = cy;
        mask |= CWWidth | CWHeight;
    }
    if ((Window)insert_after != top) {
        c.sibling = insert_after;
        c.stack_mode = insert_after ? Below : Above;
        mask |= insert_after ? CWSibling | CWStackMode : CWStackMode;
    }
    failed = 0;
    XConfigureWindow(dpy, top, mask, &c);
    if (!(flags & SWP_NOACTIVATE))
        XSetInputFocus(dpy, top, RevertToParent, CurrentTime);
    XSync(dpy, False);
    return !failed;
}
