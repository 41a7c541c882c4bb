/*
 * Stand-in for the Windows functions that the service's SafeNativeMethods imports. It is built
 * into libadvapi32.so, libkernel32.so and libwtsapi32.so, which Mono loads for advapi32.dll,
 * kernel32.dll and wtsapi32.dll. SetServiceStatus prints the state it is given; the process call
 * prints the command line it was asked to start, standing in for the program it would start.
 */
#include <stdint.h>
#include <stdio.h>

typedef struct
{
    uint32_t serviceType;
    uint32_t currentState;
    uint32_t controlsAccepted;
    uint32_t win32ExitCode;
    uint32_t serviceSpecificExitCode;
    uint32_t checkPoint;
    uint32_t waitHint;
} SERVICE_STATUS;

typedef struct
{
    void *process;
    void *thread;
    uint32_t processId;
    uint32_t threadId;
} PROCESS_INFORMATION;

int SetServiceStatus(void *serviceStatusHandle, const SERVICE_STATUS *status)
{
    printf("SetServiceStatus %u\n", status->currentState);
    fflush(stdout);
    return 1;
}

uint32_t WTSGetActiveConsoleSessionId(void)
{
    return 1;
}

int WTSQueryUserToken(uint32_t sessionId, void **token)
{
    *token = (void *)(uintptr_t)(0x100 + sessionId);
    return 1;
}

/* Prints the UTF-16 command line as UTF-8, as one line while the service's threads call it at once. */
int CreateProcessAsUserW(void *token, const uint16_t *applicationName, const uint16_t *commandLine,
                         void *processAttributes, void *threadAttributes, int inheritHandles,
                         uint32_t creationFlags, void *environment, const uint16_t *currentDirectory,
                         void *startupInfo, PROCESS_INFORMATION *processInformation)
{
    static uint32_t lastProcessId = 1000;
    flockfile(stdout);
    fputs("CreateProcessAsUser ", stdout);
    for (const uint16_t *c = commandLine; *c; c++)
    {
        if (*c < 0x80)
            putchar(*c);
        else if (*c < 0x800)
            printf("%c%c", 0xC0 | (*c >> 6), 0x80 | (*c & 0x3F));
        else
            printf("%c%c%c", 0xE0 | (*c >> 12), 0x80 | ((*c >> 6) & 0x3F), 0x80 | (*c & 0x3F));
    }
    putchar('\n');
    fflush(stdout);
    processInformation->processId = ++lastProcessId;
    processInformation->threadId = lastProcessId;
    funlockfile(stdout);
    processInformation->process = (void *)(uintptr_t)processInformation->processId;
    processInformation->thread = (void *)(uintptr_t)(processInformation->processId + 1);
    return 1;
}

int CloseHandle(void *handle)
{
    return 1;
}
