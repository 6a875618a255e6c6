/* Stand-in for user32.dll's GetWindowThreadProcessId, which Mono lacks. The Excel stand-in
   gives its instance's process id as its window handle, so the owner of a handle is the
   process of that id, whose main thread has the same id on Linux. */
int GetWindowThreadProcessId(int hWnd, int *lpdwProcessId)
{
    *lpdwProcessId = hWnd;
    return hWnd;
}
