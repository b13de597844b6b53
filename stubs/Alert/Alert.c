/*
 * Stand-in for Alert.dll, the native library that hooks laptop lid and power events on
 * Windows and sounds the alarm. It only writes each call, with its argument, as one line on
 * standard output.
 */
#include <stdio.h>

static void trace(const char *call, const char *arg)
{
    printf("%s %s\n", call, arg);
    fflush(stdout);
}

void HookAlert(void) { trace("HookAlert", ""); }

void UnHookAlert(void) { trace("UnHookAlert", ""); }

void SetAlertFile(const char *soundFile) { trace("SetAlertFile", soundFile); }

void SetLidAlertEnabled(int set) { trace("SetLidAlertEnabled", set ? "1" : "0"); }

void SetPowerAlertEnabled(int set) { trace("SetPowerAlertEnabled", set ? "1" : "0"); }
