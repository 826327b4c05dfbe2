/*
 * Stand-in for the Windows system DLL functions that AirExplorer.exe calls through P/Invoke
 * (user32.dll here). These DLLs don't exist under Mono on Linux; AirExplorer.exe.config maps them
 * to this library with Mono's dllmap. Each function does what lets the program run in one process:
 * window properties are kept in a table, EnumWindows walks the windows that carry one, and a
 * message can't reach another process, so SendMessage delivers nothing.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef int (*enum_proc)(intptr_t hwnd, intptr_t lparam);

struct prop { intptr_t hwnd; char *name; intptr_t value; struct prop *next; };
static struct prop *props;

int SetProcessDPIAware(void) { return 1; }

int SetProp(intptr_t hwnd, const char *name, intptr_t value)
{
    struct prop *p;
    for (p = props; p; p = p->next)
        if (p->hwnd == hwnd && strcmp(p->name, name) == 0) { p->value = value; return 1; }
    p = malloc(sizeof *p);
    p->hwnd = hwnd; p->name = strdup(name); p->value = value; p->next = props; props = p;
    return 1;
}

intptr_t GetProp(intptr_t hwnd, const char *name)
{
    struct prop *p;
    for (p = props; p; p = p->next)
        if (p->hwnd == hwnd && strcmp(p->name, name) == 0) return p->value;
    return 0;
}

int EnumWindows(enum_proc proc, intptr_t lparam)
{
    struct prop *p;
    for (p = props; p; p = p->next)
        if (!proc(p->hwnd, lparam)) break;
    return 1;
}

intptr_t SendMessage(intptr_t hwnd, int msg, intptr_t wparam, intptr_t lparam) { return 0; }
