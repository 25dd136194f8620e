/* Stand-in for the Win32 entries that StickyStudio calls (kernel32 LoadLibrary, user32 SendMessage and
   ReleaseCapture, gdi32 AddFontResourceEx), for Mono on Linux only. StickyStudio.exe.config maps those
   DLLs here; SendMessage and AddFontResourceEx are forwarded to WindowsStandIn.dll beside this library,
   which does the work on Mono's own controls and fontconfig. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <string.h>

/* Exported by the mono executable itself. */
extern void *mono_domain_get(void);
extern void *mono_domain_assembly_open(void *domain, const char *path);
extern void *mono_assembly_get_image(void *assembly);
extern void *mono_class_from_name(void *image, const char *space, const char *name);
extern void *mono_class_get_method_from_name(void *klass, const char *name, int count);
extern void *mono_runtime_invoke(void *method, void *target, void **args, void **exception);
extern void *mono_object_unbox(void *boxed);
extern void *mono_threads_enter_gc_unsafe_region(void **stack);
extern void mono_threads_exit_gc_unsafe_region(void *cookie, void **stack);

static void *invoke(const char *name, int count, void **args)
{
    static void *standIn;
    void *stack, *cookie = mono_threads_enter_gc_unsafe_region(&stack), *exception = NULL, *result;
    if (!standIn)
    {
        Dl_info self;
        char path[4096];
        dladdr((void *)invoke, &self);
        snprintf(path, sizeof path, "%.*sWindowsStandIn.dll", (int)(strrchr(self.dli_fname, '/') + 1 - self.dli_fname), self.dli_fname);
        standIn = mono_class_from_name(mono_assembly_get_image(mono_domain_assembly_open(mono_domain_get(), path)), "StickyStudio.Stubs", "WindowsStandIn");
    }
    result = mono_runtime_invoke(mono_class_get_method_from_name(standIn, name, count), NULL, args, &exception);
    if (exception) fprintf(stderr, "WindowsStandIn: %s threw\n", name);
    result = exception ? NULL : *(void **)mono_object_unbox(result);
    mono_threads_exit_gc_unsafe_region(cookie, &stack);
    return result;
}

/* There is no msftedit here: NoteEditor keeps Mono's own RichTextBox. */
void *LoadLibrary(const void *name) { return NULL; }

int ReleaseCapture(void) { return 1; }

void *SendMessage(void *window, int message, void *wparam, void *lparam)
{
    void *args[] = { &window, &message, &wparam, &lparam };
    return invoke("SendMessage", 4, args);
}

int AddFontResourceEx(const void *file, unsigned flags, void *reserved)
{
    void *args[] = { &file };
    return (int)(long)invoke("AddFontResourceEx", 1, args);
}
