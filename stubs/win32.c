/*
 * Stand-in for the two Windows calls that Program imports from kernel32.dll and user32.dll,
 * for machines that are not Windows. It is built twice, as kernel32.dll.so and user32.dll.so,
 * and does no real window work: there is no console window to find or to hide.
 */
#include <stddef.h>

/* No console window is found, so NULL is returned. */
void *GetConsoleWindow(void)
{
    return NULL;
}

/* Nothing is shown or hidden; 0 tells that the window was not visible before. */
int ShowWindow(void *hWnd, int nCmdShow)
{
    (void)hWnd;
    (void)nCmdShow;
    return 0;
}
