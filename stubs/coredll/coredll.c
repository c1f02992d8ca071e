/*
 * Stand-in for the Windows CE coredll.dll, for running Cavemen under Mono on Linux.
 * Clock and memory are real (clock_gettime, sysinfo and /proc/meminfo).
 * The device calls (capture, foreground window, display mode, power) are a plain
 * stand-in with no device behind them.
 *
 * Build: gcc -shared -fPIC -o libcoredll.so coredll.c
 * Only the imports the C# code actually calls are here; Mono binds the rest lazily.
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <time.h>
#include <unistd.h>
#include <sys/sysinfo.h>

/* ---- Clock (src/Engine/Clock.cs): int F(ref long) -> int F(int64_t *) ---- */

int QueryPerformanceFrequency(int64_t *frequency)
{
    if (!frequency) return 0;
    *frequency = 1000000000;            /* ticks are nanoseconds */
    return 1;
}

int QueryPerformanceCounter(int64_t *count)
{
    struct timespec ts;
    if (!count || clock_gettime(CLOCK_MONOTONIC, &ts) != 0) return 0;
    *count = (int64_t)ts.tv_sec * 1000000000 + ts.tv_nsec;
    return 1;
}

/* ---- Memory (src/Engine/NativeOS.cs): void GlobalMemoryStatus(ref MEMORYSTATUS) ---- */

/* Same layout as NativeOS.MEMORYSTATUS: eight uint fields, 32 bytes. */
typedef struct {
    uint32_t dwLength;
    uint32_t dwMemoryLoad;
    uint32_t dwTotalPhys;
    uint32_t dwAvailPhys;
    uint32_t dwTotalPageFile;
    uint32_t dwAvailPageFile;
    uint32_t dwTotalVirtual;
    uint32_t dwAvailVirtual;
} MEMORYSTATUS;

static uint32_t clamp32(uint64_t v)
{
    return v > UINT32_MAX ? UINT32_MAX : (uint32_t)v;
}

/* Value of a "Name:  123 kB" line of /proc/meminfo in bytes, or -1 if absent. */
static int64_t meminfo(const char *name)
{
    char line[256];
    unsigned long long kb;
    int64_t result = -1;
    size_t n = strlen(name);
    FILE *f = fopen("/proc/meminfo", "r");
    if (!f) return -1;
    while (fgets(line, sizeof line, f))
        if (strncmp(line, name, n) == 0 && line[n] == ':' &&
            sscanf(line + n + 1, "%llu", &kb) == 1) {
            result = (int64_t)kb * 1024;
            break;
        }
    fclose(f);
    return result;
}

void GlobalMemoryStatus(MEMORYSTATUS *ms)
{
    struct sysinfo si;
    uint64_t unit, total = 0, avail = 0, swap_total = 0, swap_free = 0, vm_total, vm_used = 0;
    int64_t available = meminfo("MemAvailable");
    unsigned long pages;
    FILE *f;

    if (!ms) return;
    if (sysinfo(&si) == 0) {
        unit = si.mem_unit ? si.mem_unit : 1;
        total = (uint64_t)si.totalram * unit;
        avail = (uint64_t)(si.freeram + si.bufferram) * unit;
        swap_total = (uint64_t)si.totalswap * unit;
        swap_free = (uint64_t)si.freeswap * unit;
    }
    /* MemAvailable (free + reclaimable cache) is what Windows calls available memory. */
    if (available >= 0) avail = (uint64_t)available;

    /* User address space, less what this process has mapped. */
    vm_total = sizeof(void *) == 8 ? (uint64_t)1 << 47 : (uint64_t)3 << 30;
    if ((f = fopen("/proc/self/statm", "r"))) {
        if (fscanf(f, "%lu", &pages) == 1) vm_used = (uint64_t)pages * (uint64_t)sysconf(_SC_PAGESIZE);
        fclose(f);
    }

    ms->dwLength = sizeof *ms;
    ms->dwMemoryLoad = total ? (uint32_t)((total - (avail < total ? avail : total)) * 100 / total) : 0;
    ms->dwTotalPhys = clamp32(total);
    ms->dwAvailPhys = clamp32(avail);
    ms->dwTotalPageFile = clamp32(swap_total);
    ms->dwAvailPageFile = clamp32(swap_free);
    ms->dwTotalVirtual = clamp32(vm_total);
    ms->dwAvailVirtual = clamp32(vm_used < vm_total ? vm_total - vm_used : 0);
}

/* ---- Window calls (src/Engine/NativeOS.cs), no window system behind them ---- */

/* Win32 has one capture window per thread; the game asks from its UI thread only. */
static void *capture;

void *GetCapture(void)
{
    return capture;
}

void *SetCapture(void *hwnd)          /* returns the previous capture window */
{
    void *previous = capture;
    capture = hwnd;
    return previous;
}

int SetForegroundWindow(void *hwnd)   /* C# bool return = 4-byte BOOL */
{
    (void)hwnd;
    return 1;
}

/* ---- Display and power (src/DeviceScreen.cs), no device behind them ---- */

#define DISP_CHANGE_SUCCESSFUL 0
#define DISP_CHANGE_BADPARAM  (-5)

/*
 * deviceName is a C# string with the default CharSet (UTF-8 here); deviceMode is
 * DeviceScreen.DeviceMode passed by ref. It is left untouched: a rotation query
 * (DM_DISPLAYQUERYORIENTATION) then reads DisplayOrientation == 0, "no rotation
 * supported", and a mode change succeeds without changing anything.
 */
int ChangeDisplaySettingsEx(const char *deviceName, void *deviceMode, void *hwnd,
                            int flags, void *param)
{
    (void)deviceName; (void)hwnd; (void)flags; (void)param;
    return deviceMode ? DISP_CHANGE_SUCCESSFUL : DISP_CHANGE_BADPARAM;
}

/* pvDevice is e.g. "BKL1:" (UTF-8); deviceState is the PowerState enum (int). */
void *SetPowerRequirement(const char *pvDevice, int deviceState, int deviceFlags,
                          void *pvSystemState, int stateFlags)
{
    static int handle;
    (void)pvDevice; (void)deviceState; (void)deviceFlags; (void)pvSystemState; (void)stateFlags;
    return &handle;                   /* any non-null handle */
}

int ReleasePowerRequirement(void *handle)
{
    (void)handle;
    return 0;                         /* ERROR_SUCCESS */
}
