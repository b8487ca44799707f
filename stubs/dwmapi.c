/* Stand-in for Windows' dwmapi.dll (the desktop window manager), which this machine lacks.
 * There is no DWM frame here, so the attribute is refused with E_FAIL and callers keep their
 * own window bounds. Built into stubs/libdwmapi.so; Mono finds it for "dwmapi.dll". */
int DwmGetWindowAttribute(void *hwnd, int attribute, void *value, int size) { return (int)0x80004005; }
