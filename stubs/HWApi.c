/*
 * STAND-IN for the controller's native HWApi library (HWApi.dll) and its device.
 *
 * The controller and its native library are not here. This file simulates one controller with
 * an operator panel (one operator control of each kind, LEDs), type label, diagnosis sensors and
 * battery, connection box and RFID reader. It exports the functions that the C# wrapper calls,
 * with the C signatures and struct layouts that NativeMethods.cs declares (64-bit handles).
 * Reads return the simulated device's state, writes change it, and each input change queues an
 * event as the device would send it.
 *
 * HWApiSimulate() is no part of HWApi.dll: through a short text command a test or a try does
 * what an operator would (see the command list above the function).
 *
 * HWApi.targets beside this file builds it with gcc into libHWApi.dll.so, which
 * DllImport("HWApi.dll") finds on Linux.
 */
#include <pthread.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <time.h>

#define EXPORT __attribute__((visibility("default")))

#define RESULT_OK 0
#define RESULT_NOT_OK (-1)
#define RESULT_TIMEOUT (-4)
#define RESULT_NOT_EQUIPPED (-6)
#define RESULT_NOT_CONNECTED (-7)

enum { JOYSTICK = 1, HANDWHEEL, PUSHBUTTON, KEYSWITCH, POTENTIOMETER, ROTARYSWITCH, SELECTORSWITCH,
       EMERGENCYSTOP, ENABLINGSWITCH, KEYBOARD, BUZZER, PUSHSWITCH };

#define MAX_AXES 6
#define MAX_KEYS 128
#define MAX_INFOS 256
#define MAX_HANDLES 64
#define MAX_EVENTS 64
#define HANDLE_BASE ((int64_t)1 << 32)
#define TEXT_LEN 60
#define USER_DATA_SIZE 64
#define QUEUE_ENTRY_SIZE 304

/* ---- the device ---- */

typedef struct {
    int type;
    const char *name;
    int count;              /* notches, positions, axes or keys */
    int min, max;           /* joystick axes and potentiometer range */
    int equipped;           /* LED of a push element, push button of a handwheel */
    int position;           /* wheel, switch or element position, state */
    int ledState;
    int pushbutton;         /* handwheel push button position */
    int axes[MAX_AXES];
    uint8_t keys[MAX_KEYS / 8];
    int buzzLength, buzzFreq;
} Control;

static Control sControls[] = {
    { .type = JOYSTICK, .name = "JOY1", .count = 3, .min = -127, .max = 127 },
    { .type = HANDWHEEL, .name = "HW1", .count = 100, .equipped = 1 },
    { .type = PUSHBUTTON, .name = "PB1", .equipped = 1 },
    { .type = PUSHBUTTON, .name = "PB2" },
    { .type = KEYSWITCH, .name = "KS1", .count = 3 },
    { .type = POTENTIOMETER, .name = "POT1", .min = 0, .max = 1000 },
    { .type = ROTARYSWITCH, .name = "SWITCH1", .count = 8 },
    { .type = SELECTORSWITCH, .name = "SELECTOR1", .count = 4 },
    { .type = EMERGENCYSTOP, .name = "EMERGENCY_STOP" },
    { .type = ENABLINGSWITCH, .name = "ENABLING_SWITCH" },
    { .type = KEYBOARD, .name = "KEYBOARD1", .count = 8 },
    { .type = BUZZER, .name = "BUZZER1" },
    { .type = PUSHSWITCH, .name = "PS1", .equipped = 1 },
    { .type = PUSHSWITCH, .name = "PS2" },
};
#define NUM_CONTROLS ((int)(sizeof(sControls) / sizeof(sControls[0])))

/* LEDs by index; index 3 is not equipped */
static const int sLedEquipped[] = { 1, 1, 1, 0, 1 };
static int sLedState[5];
#define NUM_LED_INDEXES ((int)(sizeof(sLedEquipped) / sizeof(sLedEquipped[0])))

typedef struct {
    char name[TEXT_LEN];
    char serialNumberText[TEXT_LEN];
    uint32_t ibnTime, serialNumber, orderNumber, hardwareRevision, functionVariant;
} DeviceInfo;

typedef struct {
    int32_t acLineStatus, chargeStatus;
    uint32_t addInfoFlags;
    int32_t lifePercent, lifeTime;
} BatteryStatus;

static DeviceInfo sTypeLabel = { "STANDIN-CONTROLLER", "SN-000123", 1700000000u, 123u, 4711u, 2u, 1u };
static int32_t sCpuTemp = 45000, sFanSpeed = 2500000;
static int sBatteryAvailable = 1;
static BatteryStatus sBattery = { 1, 1, 1, 80, 120 };

static int sBoxPlugged = 1;
static DeviceInfo sBox = { "CONNECTION_BOX", "CB-98765", 0, 98765u, 0, 0, 0 };
static uint32_t sBoxAddress = 3;
static double sBoxDistance = 1.5;
static int32_t sBoxZone = 1;
static int32_t sBoxCommand;

static int sCardPresent;
static uint8_t sCardUid[8];
static uint8_t sCardData[USER_DATA_SIZE];
static int32_t sRfidLed;

/* ---- locking, time and the event queues ---- */

static pthread_mutex_t sLock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t sChanged;
static pthread_once_t sOnce = PTHREAD_ONCE_INIT;
static struct timespec sStart;

static void init(void)
{
    pthread_condattr_t attr;
    pthread_condattr_init(&attr);
    pthread_condattr_setclock(&attr, CLOCK_MONOTONIC);
    pthread_cond_init(&sChanged, &attr);
    clock_gettime(CLOCK_MONOTONIC, &sStart);
}

static void lock(void)
{
    pthread_once(&sOnce, init);
    pthread_mutex_lock(&sLock);
}

static void unlock(void)
{
    pthread_mutex_unlock(&sLock);
}

static uint32_t timestamp(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return (uint32_t)((now.tv_sec - sStart.tv_sec) * 1000 + (now.tv_nsec - sStart.tv_nsec) / 1000000);
}

/* waits for a change until the deadline; returns 0 when the deadline has passed */
static int waitForChange(const struct timespec *deadline)
{
    return pthread_cond_timedwait(&sChanged, &sLock, deadline) == 0;
}

static struct timespec deadlineIn(int32_t timeoutMs)
{
    struct timespec deadline;
    clock_gettime(CLOCK_MONOTONIC, &deadline);
    if (timeoutMs < 0)
    {
        timeoutMs = 0;
    }
    deadline.tv_sec += timeoutMs / 1000;
    deadline.tv_nsec += (long)(timeoutMs % 1000) * 1000000;
    if (deadline.tv_nsec >= 1000000000)
    {
        deadline.tv_sec++;
        deadline.tv_nsec -= 1000000000;
    }
    return deadline;
}

/* one bounded queue; the oldest entry is dropped when it is full */
typedef struct {
    int count;
    unsigned char entries[MAX_EVENTS][QUEUE_ENTRY_SIZE];
} Queue;

static void push(Queue *queue, const void *entry, size_t size)
{
    if (queue->count == MAX_EVENTS)
    {
        memmove(queue->entries[0], queue->entries[1], sizeof(queue->entries[0]) * (MAX_EVENTS - 1));
        queue->count--;
    }
    memcpy(queue->entries[queue->count++], entry, size);
    pthread_cond_broadcast(&sChanged);
}

static void removeAt(Queue *queue, int index)
{
    memmove(queue->entries[index], queue->entries[index + 1], sizeof(queue->entries[0]) * (queue->count - index - 1));
    queue->count--;
}

/* ---- operator controls ---- */

typedef struct { int32_t min, max; } Range;

typedef struct {
    int32_t type;
    uint32_t timestamp;
    union {
        int32_t axes[MAX_AXES];
        struct { int32_t position, source; } handwheel;   /* the wheel's position, whatever the source */
        struct { int32_t position, ledState; } pushElement;
        struct { uint32_t keyCode, keyCodeRaw; int32_t keyState; } key;
        int32_t position;
    } u;
} OpEvent;

typedef struct { int64_t handle; OpEvent event; } QueuedOpEvent;

static int sHandles[MAX_HANDLES];      /* control index + 1 of each open handle, 0 when free */
static Queue sOpEvents;

static Control *findControl(const char *name)
{
    for (int i = 0; i < NUM_CONTROLS; i++)
    {
        if (strcmp(sControls[i].name, name) == 0)
        {
            return &sControls[i];
        }
    }
    return NULL;
}

/* the control of an open handle, if it is of the type; call with the lock held */
static Control *control(int64_t handle, int type)
{
    int64_t slot = handle - HANDLE_BASE;
    if (slot < 0 || slot >= MAX_HANDLES || sHandles[slot] == 0)
    {
        return NULL;
    }
    Control *c = &sControls[sHandles[slot] - 1];
    return c->type == type ? c : NULL;
}

/* queues the event for each open handle of the control; call with the lock held */
static void queueOpEvent(Control *c, OpEvent *event)
{
    QueuedOpEvent queued;
    event->type = c->type;
    event->timestamp = timestamp();
    queued.event = *event;
    for (int slot = 0; slot < MAX_HANDLES; slot++)
    {
        if (sHandles[slot] - 1 == c - sControls)
        {
            queued.handle = HANDLE_BASE + slot;
            push(&sOpEvents, &queued, sizeof(queued));
        }
    }
}

static uint32_t keyCode(int key)
{
    return 0x70u + (uint32_t)key;
}

static uint32_t keyCodeRaw(int key)
{
    return 0x3Bu + (uint32_t)key;
}

typedef struct {
    uint32_t noOfOpControlsInfos;
    struct { int32_t type; const char *name; } opcontrolsInfo[MAX_INFOS];
} OpControlsInfos;

static OpControlsInfos sInfos;

EXPORT int32_t HWApiOpControlsGetAvailableControls(OpControlsInfos **infos)
{
    lock();
    sInfos.noOfOpControlsInfos = NUM_CONTROLS;
    for (int i = 0; i < NUM_CONTROLS; i++)
    {
        sInfos.opcontrolsInfo[i].type = sControls[i].type;
        sInfos.opcontrolsInfo[i].name = sControls[i].name;
    }
    *infos = &sInfos;
    unlock();
    return RESULT_OK;
}

EXPORT int32_t HWApiOpControlsOpen(const char *name, int64_t *handle)
{
    int result = RESULT_NOT_OK;
    lock();
    Control *c = name ? findControl(name) : NULL;
    for (int slot = 0; c != NULL && slot < MAX_HANDLES; slot++)
    {
        if (sHandles[slot] == 0)
        {
            sHandles[slot] = (int)(c - sControls) + 1;
            *handle = HANDLE_BASE + slot;
            result = RESULT_OK;
            break;
        }
    }
    unlock();
    return result;
}

EXPORT int32_t HWApiOpControlsClose(int64_t handle)
{
    int64_t slot = handle - HANDLE_BASE;
    if (slot < 0 || slot >= MAX_HANDLES)
    {
        return RESULT_NOT_OK;
    }
    lock();
    int result = sHandles[slot] != 0 ? RESULT_OK : RESULT_NOT_OK;
    sHandles[slot] = 0;
    for (int i = sOpEvents.count - 1; i >= 0; i--)
    {
        if (((QueuedOpEvent *)sOpEvents.entries[i])->handle == handle)
        {
            removeAt(&sOpEvents, i);
        }
    }
    unlock();
    return result;
}

/* reads a position, count or range of a control of one type */
static int32_t readValue(int64_t handle, int type, size_t offset, void *value, size_t size)
{
    lock();
    Control *c = control(handle, type);
    if (c != NULL)
    {
        memcpy(value, (char *)c + offset, size);
    }
    unlock();
    return c != NULL ? RESULT_OK : RESULT_NOT_OK;
}

#define READ(type, field, value) readValue(handle, type, offsetof(Control, field), value, sizeof(int32_t))

typedef struct { uint32_t mountLocation; int32_t count; } CountInfo;
typedef struct { uint32_t mountLocation; uint32_t numNotches; uint8_t pushbuttonAvailable; } HandwheelInfo2;
typedef struct { uint32_t mountLocation; int32_t numAxes; Range ranges[MAX_AXES]; } JoystickInfo;
typedef struct { uint32_t mountLocation; Range range; } PotentiometerInfo;
typedef struct { uint32_t mountLocation; uint8_t ledAvailable; } PushElementInfo;
typedef struct { int32_t position, ledState; } PushElementState;
typedef struct { int32_t numKeys; uint32_t keyCode[MAX_KEYS]; } KeyboardInfo;
typedef struct { int32_t length; } BuzzerState;
typedef struct { int32_t length, freq; } BuzzerState2;

EXPORT int32_t HWApiOpControlsGetHandwheelInfo(int64_t handle, CountInfo *info)
{
    info->mountLocation = 0;
    return READ(HANDWHEEL, count, &info->count);
}

EXPORT int32_t HWApiOpControlsGetHandwheelInfo2(int64_t handle, HandwheelInfo2 *info)
{
    int32_t equipped = 0;
    info->mountLocation = 0;
    int32_t result = READ(HANDWHEEL, count, &info->numNotches);
    if (result == RESULT_OK)
    {
        result = READ(HANDWHEEL, equipped, &equipped);
    }
    info->pushbuttonAvailable = (uint8_t)equipped;
    return result;
}

EXPORT int32_t HWApiOpControlsReadHandwheel(int64_t handle, int32_t *position)
{
    return READ(HANDWHEEL, position, position);
}

EXPORT int32_t HWApiOpControlsReadHandwheel2(int64_t handle, int32_t state[2])
{
    int32_t result = READ(HANDWHEEL, position, &state[0]);
    return result == RESULT_OK ? READ(HANDWHEEL, pushbutton, &state[1]) : result;
}

EXPORT int32_t HWApiOpControlsWriteHandwheel(int64_t handle, int32_t position)
{
    lock();
    Control *c = control(handle, HANDWHEEL);
    if (c != NULL)
    {
        c->position = position;
    }
    unlock();
    return c != NULL ? RESULT_OK : RESULT_NOT_OK;
}

EXPORT int32_t HWApiOpControlsGetKeyswitchInfo(int64_t handle, CountInfo *info)
{
    info->mountLocation = 0;
    return READ(KEYSWITCH, count, &info->count);
}

EXPORT int32_t HWApiOpControlsReadKeyswitch(int64_t handle, int32_t *position)
{
    return READ(KEYSWITCH, position, position);
}

EXPORT int32_t HWApiOpControlsGetRotaryswitchInfo(int64_t handle, CountInfo *info)
{
    info->mountLocation = 0;
    return READ(ROTARYSWITCH, count, &info->count);
}

EXPORT int32_t HWApiOpControlsReadRotaryswitch(int64_t handle, int32_t *position)
{
    return READ(ROTARYSWITCH, position, position);
}

EXPORT int32_t HWApiOpControlsGetSelectorswitchInfo(int64_t handle, CountInfo *info)
{
    info->mountLocation = 0;
    return READ(SELECTORSWITCH, count, &info->count);
}

EXPORT int32_t HWApiOpControlsReadSelectorswitch(int64_t handle, int32_t *position)
{
    return READ(SELECTORSWITCH, position, position);
}

EXPORT int32_t HWApiOpControlsGetPotentiometerInfo(int64_t handle, PotentiometerInfo *info)
{
    info->mountLocation = 0;
    return readValue(handle, POTENTIOMETER, offsetof(Control, min), &info->range.min, sizeof(Range));
}

EXPORT int32_t HWApiOpControlsReadPotentiometer(int64_t handle, int32_t *position)
{
    return READ(POTENTIOMETER, position, position);
}

EXPORT int32_t HWApiOpControlsReadEmergencystop(int64_t handle, int32_t *position)
{
    return READ(EMERGENCYSTOP, position, position);
}

EXPORT int32_t HWApiOpControlsReadEnablingswitch(int64_t handle, int32_t *position)
{
    return READ(ENABLINGSWITCH, position, position);
}

EXPORT int32_t HWApiOpControlsGetJoystickInfo(int64_t handle, JoystickInfo *info)
{
    lock();
    Control *c = control(handle, JOYSTICK);
    memset(info, 0, sizeof(*info));
    for (int axis = 0; c != NULL && axis < c->count; axis++)
    {
        info->ranges[axis].min = c->min;
        info->ranges[axis].max = c->max;
    }
    info->numAxes = c != NULL ? c->count : 0;
    unlock();
    return c != NULL ? RESULT_OK : RESULT_NOT_OK;
}

EXPORT int32_t HWApiOpControlsReadJoystick(int64_t handle, int32_t axes[MAX_AXES])
{
    return readValue(handle, JOYSTICK, offsetof(Control, axes), axes, sizeof(int32_t) * MAX_AXES);
}

EXPORT int32_t HWApiOpControlsGetKeyboardInfo(int64_t handle, KeyboardInfo *info)
{
    int32_t result = READ(KEYBOARD, count, &info->numKeys);
    for (int key = 0; result == RESULT_OK && key < info->numKeys; key++)
    {
        info->keyCode[key] = keyCode(key);
    }
    return result;
}

EXPORT int32_t HWApiOpControlsReadKeyboard(int64_t handle, uint8_t keys[MAX_KEYS / 8])
{
    return readValue(handle, KEYBOARD, offsetof(Control, keys), keys, MAX_KEYS / 8);
}

EXPORT int32_t HWApiOpControlsReadKeyboardRaw(int64_t handle, uint8_t keys[MAX_KEYS / 8])
{
    return HWApiOpControlsReadKeyboard(handle, keys);
}

static int32_t getPushElementInfo(int64_t handle, int type, PushElementInfo *info)
{
    int32_t equipped = 0;
    int32_t result = readValue(handle, type, offsetof(Control, equipped), &equipped, sizeof(equipped));
    info->mountLocation = 0;
    info->ledAvailable = (uint8_t)equipped;
    return result;
}

static int32_t writePushElementLed(int64_t handle, int type, int32_t ledState)
{
    lock();
    Control *c = control(handle, type);
    int32_t result = c == NULL ? RESULT_NOT_OK : !c->equipped ? RESULT_NOT_EQUIPPED : RESULT_OK;
    if (result == RESULT_OK)
    {
        c->ledState = ledState;
    }
    unlock();
    return result;
}

EXPORT int32_t HWApiOpControlsGetPushbuttonInfo(int64_t handle, PushElementInfo *info)
{
    return getPushElementInfo(handle, PUSHBUTTON, info);
}

EXPORT int32_t HWApiOpControlsReadPushbutton(int64_t handle, PushElementState *state)
{
    return readValue(handle, PUSHBUTTON, offsetof(Control, position), &state->position, sizeof(*state));
}

EXPORT int32_t HWApiOpControlsWritePushbuttonLED(int64_t handle, int32_t ledState)
{
    return writePushElementLed(handle, PUSHBUTTON, ledState);
}

EXPORT int32_t HWApiOpControlsGetPushswitchInfo(int64_t handle, PushElementInfo *info)
{
    return getPushElementInfo(handle, PUSHSWITCH, info);
}

EXPORT int32_t HWApiOpControlsReadPushswitch(int64_t handle, PushElementState *state)
{
    return readValue(handle, PUSHSWITCH, offsetof(Control, position), &state->position, sizeof(*state));
}

EXPORT int32_t HWApiOpControlsWritePushswitchLED(int64_t handle, int32_t ledState)
{
    return writePushElementLed(handle, PUSHSWITCH, ledState);
}

static int32_t writeBuzzer(int64_t handle, int32_t length, int32_t freq)
{
    lock();
    Control *c = control(handle, BUZZER);
    if (c != NULL)
    {
        c->buzzLength = length;
        c->buzzFreq = freq;
    }
    unlock();
    return c != NULL ? RESULT_OK : RESULT_NOT_OK;
}

EXPORT int32_t HWApiOpControlsWriteBuzzer(int64_t handle, BuzzerState state)
{
    return writeBuzzer(handle, state.length, 0);
}

EXPORT int32_t HWApiOpControlsWriteBuzzer2(int64_t handle, BuzzerState2 state)
{
    return writeBuzzer(handle, state.length, state.freq);
}

EXPORT int32_t HWApiOpControlsReadEvent2(const int64_t *handles, uint32_t numHandles, int64_t *signalledHandle,
    OpEvent *evtData, uint32_t evtDataBufSize, int32_t timeoutMs)
{
    if (handles == NULL || evtData == NULL || evtDataBufSize < sizeof(OpEvent))
    {
        return RESULT_NOT_OK;
    }
    struct timespec deadline = deadlineIn(timeoutMs);
    int32_t result = RESULT_TIMEOUT;
    lock();
    do
    {
        for (int i = 0; result == RESULT_TIMEOUT && i < sOpEvents.count; i++)
        {
            QueuedOpEvent *queued = (QueuedOpEvent *)sOpEvents.entries[i];
            for (uint32_t h = 0; h < numHandles; h++)
            {
                if (handles[h] == queued->handle)
                {
                    *signalledHandle = queued->handle;
                    *evtData = queued->event;
                    removeAt(&sOpEvents, i);
                    result = RESULT_OK;
                    break;
                }
            }
        }
    } while (result == RESULT_TIMEOUT && waitForChange(&deadline));
    unlock();
    return result;
}

EXPORT int32_t HWApiOpControlsGetLEDCount(uint32_t *ledCount)
{
    uint32_t count = 0;
    for (int i = 0; i < NUM_LED_INDEXES; i++)
    {
        count += (uint32_t)sLedEquipped[i];
    }
    *ledCount = count;
    return RESULT_OK;
}

EXPORT int32_t HWApiOpControlsGetMaxLEDIndex(uint32_t *maxLedIndex)
{
    *maxLedIndex = NUM_LED_INDEXES - 1;
    return RESULT_OK;
}

EXPORT int32_t HWApiOpControlsGetLED(uint32_t ledIndex, int32_t *ledState)
{
    if (ledIndex >= (uint32_t)NUM_LED_INDEXES || !sLedEquipped[ledIndex])
    {
        return RESULT_NOT_EQUIPPED;
    }
    lock();
    *ledState = sLedState[ledIndex];
    unlock();
    return RESULT_OK;
}

EXPORT int32_t HWApiOpControlsSetLED(uint32_t ledIndex, int32_t ledState)
{
    if (ledIndex >= (uint32_t)NUM_LED_INDEXES || !sLedEquipped[ledIndex])
    {
        return RESULT_NOT_EQUIPPED;
    }
    lock();
    sLedState[ledIndex] = ledState;
    unlock();
    return RESULT_OK;
}

/* ---- type label and diagnosis ---- */

EXPORT int32_t HWApiTypeLabelGetDeviceInfo(int32_t typePltDevice, DeviceInfo *info)
{
    if (typePltDevice != 0)
    {
        return RESULT_NOT_OK;
    }
    lock();
    *info = sTypeLabel;
    unlock();
    return RESULT_OK;
}

EXPORT int32_t HWApiDiagGetSensor(uint32_t sensor, int32_t *value)
{
    int32_t result = RESULT_OK;
    lock();
    if (sensor == 4)
    {
        *value = sCpuTemp;
    }
    else if (sensor == 5)
    {
        *value = sFanSpeed;
    }
    else
    {
        result = RESULT_NOT_OK;
    }
    unlock();
    return result;
}

EXPORT int32_t HWApiDiagGetBatteryStatus(BatteryStatus *status)
{
    lock();
    int32_t result = sBatteryAvailable ? RESULT_OK : RESULT_NOT_EQUIPPED;
    if (sBatteryAvailable)
    {
        *status = sBattery;
    }
    unlock();
    return result;
}

/* ---- connection box ---- */

typedef union {
    uint32_t address;
    DeviceInfo detected;
    struct { uint32_t address; DeviceInfo info; } addressInfo;
    struct { DeviceInfo detected, info; } disconnectNotPossible;
    struct { double distance; int32_t zone; } walUpdate;
} BoxEventData;

typedef struct { int32_t type; BoxEventData data; } BoxEvent;
typedef struct { int32_t result; uint32_t address; } AddressSwitchEvent;

static Queue sBoxEvents, sAddressSwitchEvents;
_Static_assert(sizeof(BoxEvent) <= QUEUE_ENTRY_SIZE, "queue entry too small");

/* queues a connection box event of the type (1-9) with the box's data; call with the lock held */
static void queueBoxEvent(int32_t type)
{
    BoxEvent event;
    memset(&event, 0, sizeof(event));
    event.type = type;
    switch (type)
    {
        case 1:
            event.data.address = sBoxAddress;
            break;
        case 2: case 4: case 6:
            event.data.detected = sBox;
            break;
        case 3: case 5:
            event.data.addressInfo.address = sBoxAddress;
            event.data.addressInfo.info = sBox;
            break;
        case 7:
            event.data.disconnectNotPossible.detected = sBox;
            event.data.disconnectNotPossible.info = sBox;
            break;
        case 9:
            event.data.walUpdate.distance = sBoxDistance;
            event.data.walUpdate.zone = sBoxZone;
            break;
    }
    push(&sBoxEvents, &event, sizeof(event));
}

static void queueAddressSwitchEvent(int32_t result)
{
    AddressSwitchEvent event = { result, sBoxAddress };
    push(&sAddressSwitchEvents, &event, sizeof(event));
}

EXPORT int32_t HWApiConnectionBoxGetDeviceInfo(DeviceInfo *info)
{
    lock();
    int32_t result = sBoxPlugged ? RESULT_OK : RESULT_NOT_CONNECTED;
    if (sBoxPlugged)
    {
        *info = sBox;
    }
    unlock();
    return result;
}

EXPORT int32_t HWApiConnectionBoxGetAddressSwitch(uint32_t *address)
{
    lock();
    int32_t result = sBoxPlugged ? RESULT_OK : RESULT_NOT_CONNECTED;
    if (sBoxPlugged)
    {
        *address = sBoxAddress;
    }
    unlock();
    return result;
}

EXPORT int32_t HWApiConnectionBoxGetWorkAreaInfo(double *distance, int32_t *zone)
{
    lock();
    *distance = sBoxDistance;
    *zone = sBoxZone;
    unlock();
    return RESULT_OK;
}

EXPORT int32_t HWApiConnectionBoxSetCommand(int32_t command)
{
    if (command < 1 || command > 3)
    {
        return RESULT_NOT_OK;
    }
    lock();
    int32_t result = sBoxPlugged ? RESULT_OK : RESULT_NOT_CONNECTED;
    if (sBoxPlugged)
    {
        sBoxCommand = command;
        if (command == 1)
        {
            queueBoxEvent(5);       /* connected */
        }
        else if (command == 2)
        {
            queueBoxEvent(3);       /* disconnected: connect is possible again */
        }
    }
    unlock();
    return result;
}

/* waits up to the timeout for the first entry of the queue and takes it; call with the lock held */
static int takeFirst(Queue *queue, void *entry, size_t size, int32_t timeoutMs)
{
    struct timespec deadline = deadlineIn(timeoutMs);
    while (queue->count == 0)
    {
        if (!waitForChange(&deadline) && queue->count == 0)
        {
            return 0;
        }
    }
    memcpy(entry, queue->entries[0], size);
    removeAt(queue, 0);
    return 1;
}

EXPORT int32_t HWApiConnectionBoxGetAddressSwitchEvent(int32_t timeoutMs, uint32_t *address)
{
    AddressSwitchEvent event;
    lock();
    int taken = takeFirst(&sAddressSwitchEvents, &event, sizeof(event), timeoutMs);
    unlock();
    if (!taken)
    {
        return RESULT_TIMEOUT;
    }
    *address = event.address;
    return event.result;
}

EXPORT int32_t HWApiConnectionBoxGetEvent(int32_t timeoutMs, int32_t *eventType, BoxEventData *evtData,
    uint32_t evtDataBufSize)
{
    BoxEvent event;
    if (evtDataBufSize < sizeof(BoxEventData))
    {
        return RESULT_NOT_OK;
    }
    lock();
    int taken = takeFirst(&sBoxEvents, &event, sizeof(event), timeoutMs);
    unlock();
    if (!taken)
    {
        return RESULT_TIMEOUT;
    }
    *eventType = event.type;
    *evtData = event.data;
    return RESULT_OK;
}

/* ---- RFID reader ---- */

static Queue sRfidEvents;

EXPORT int32_t HWApiRFIDModuleAvailable(uint8_t *available)
{
    *available = 1;
    return RESULT_OK;
}

EXPORT int32_t HWApiRFIDGetUid(uint8_t uid[8])
{
    lock();
    int present = sCardPresent;
    if (present)
    {
        memcpy(uid, sCardUid, sizeof(sCardUid));
    }
    unlock();
    return present ? RESULT_OK : RESULT_NOT_OK;
}

EXPORT int32_t HWApiRFIDGetUserDataSize(uint32_t *size)
{
    lock();
    int present = sCardPresent;
    unlock();
    *size = present ? USER_DATA_SIZE : 0;
    return present ? RESULT_OK : RESULT_NOT_OK;
}

static int32_t accessUserData(uint32_t addr, uint8_t *buf, uint32_t len, int write)
{
    if (buf == NULL || addr > USER_DATA_SIZE || len > USER_DATA_SIZE - addr)
    {
        return RESULT_NOT_OK;
    }
    lock();
    int present = sCardPresent;
    if (present && write)
    {
        memcpy(sCardData + addr, buf, len);
    }
    else if (present)
    {
        memcpy(buf, sCardData + addr, len);
    }
    unlock();
    return present ? RESULT_OK : RESULT_NOT_OK;
}

EXPORT int32_t HWApiRFIDReadUserData(uint32_t addr, uint8_t *buf, uint32_t len)
{
    return accessUserData(addr, buf, len, 0);
}

EXPORT int32_t HWApiRFIDWriteUserData(uint32_t addr, const uint8_t *buf, uint32_t len)
{
    return accessUserData(addr, (uint8_t *)buf, len, 1);
}

EXPORT int32_t HWApiRFIDSetLED(uint32_t led, int32_t state)
{
    if (led != 0 || (state != 0 && state != 1))
    {
        return RESULT_NOT_OK;
    }
    lock();
    sRfidLed = state;
    unlock();
    return RESULT_OK;
}

EXPORT int32_t HWApiRFIDGetEvent(int32_t timeoutMs, int32_t *eventType)
{
    lock();
    int taken = takeFirst(&sRfidEvents, eventType, sizeof(*eventType), timeoutMs);
    unlock();
    return taken ? RESULT_OK : RESULT_TIMEOUT;
}

/* ---- simulation entry ----
 * Commands (one a call; names as in GetAvailableControls):
 *   set NAME VALUE           position or state of a handwheel, switch, potentiometer, push element,
 *                            emergency stop or enabling switch
 *   push NAME VALUE          position of a handwheel's push button
 *   axis NAME AXIS VALUE     a joystick axis
 *   key NAME KEY STATE       press (1) or release (0) the key with that index
 *   buzzer NAME              replies "LENGTH FREQ" of the last beep
 *   typelabel NAME SERIALTEXT IBNTIME SERIAL ORDER HWREVISION VARIANT
 *   sensor 4|5 VALUE         CPU temperature or fan speed
 *   battery none | battery ACLINE CHARGE FLAGS PERCENT TIME
 *   box plug SERIALTEXT SERIAL ADDRESS | box unplug | box address ADDRESS
 *   box workarea DISTANCE ZONE | box event TYPE (1-9)
 *   box command              replies the last command set (1 connect, 2 disconnect, 3 cancel)
 *   card UID (16 hex digits) | card none        places or removes a card on the RFID reader
 *   rfidled                  replies the RFID LED state
 * Returns 0, or -1 for an unknown command, name or value.
 */
static int32_t simulateOpControl(const char *command, char *reply, int32_t replySize)
{
    char verb[16], name[TEXT_LEN];
    int a = 0, b = 0;
    int n = sscanf(command, "%15s %59s %d %d", verb, name, &a, &b);
    Control *c = n >= 2 ? findControl(name) : NULL;
    OpEvent event;
    memset(&event, 0, sizeof(event));
    if (c == NULL)
    {
        return RESULT_NOT_OK;
    }
    if (strcmp(verb, "set") == 0 && n == 3 && c->type != JOYSTICK && c->type != KEYBOARD && c->type != BUZZER)
    {
        c->position = a;
        if (c->type == HANDWHEEL)
        {
            event.u.handwheel.position = a;
            event.u.handwheel.source = 1;
        }
        else
        {
            event.u.pushElement.position = a;
            event.u.pushElement.ledState = c->ledState;
        }
    }
    else if (strcmp(verb, "push") == 0 && n == 3 && c->type == HANDWHEEL && c->equipped)
    {
        c->pushbutton = a;
        event.u.handwheel.position = c->position;
        event.u.handwheel.source = 2;
    }
    else if (strcmp(verb, "axis") == 0 && n == 4 && c->type == JOYSTICK && a >= 0 && a < c->count)
    {
        c->axes[a] = b;
        memcpy(event.u.axes, c->axes, sizeof(event.u.axes));
    }
    else if (strcmp(verb, "key") == 0 && n == 4 && c->type == KEYBOARD && a >= 0 && a < c->count)
    {
        uint8_t mask = (uint8_t)(1u << (a % 8));
        c->keys[a / 8] = (uint8_t)(b ? c->keys[a / 8] | mask : c->keys[a / 8] & ~mask);
        event.u.key.keyCode = keyCode(a);
        event.u.key.keyCodeRaw = keyCodeRaw(a);
        event.u.key.keyState = b ? 1 : 0;
    }
    else if (strcmp(verb, "buzzer") == 0 && n == 2 && c->type == BUZZER)
    {
        snprintf(reply, (size_t)replySize, "%d %d", c->buzzLength, c->buzzFreq);
        return RESULT_OK;
    }
    else
    {
        return RESULT_NOT_OK;
    }
    queueOpEvent(c, &event);
    return RESULT_OK;
}

static int32_t simulateDevice(const char *command, char *reply, int32_t replySize)
{
    char verb[16], word[TEXT_LEN], text[TEXT_LEN];
    unsigned int a = 0, b = 0;
    int value = 0;
    double distance = 0;
    int n = sscanf(command, "%15s %59s", verb, word);
    if (strcmp(verb, "typelabel") == 0)
    {
        DeviceInfo info;
        if (sscanf(command, "%*s %59s %59s %u %u %u %u %u", info.name, info.serialNumberText, &info.ibnTime,
                &info.serialNumber, &info.orderNumber, &info.hardwareRevision, &info.functionVariant) != 7)
        {
            return RESULT_NOT_OK;
        }
        sTypeLabel = info;
    }
    else if (strcmp(verb, "sensor") == 0 && sscanf(command, "%*s %u %d", &a, &value) == 2 && (a == 4 || a == 5))
    {
        *(a == 4 ? &sCpuTemp : &sFanSpeed) = value;
    }
    else if (strcmp(verb, "battery") == 0 && n == 2 && strcmp(word, "none") == 0)
    {
        sBatteryAvailable = 0;
    }
    else if (strcmp(verb, "battery") == 0)
    {
        BatteryStatus status;
        if (sscanf(command, "%*s %d %d %u %d %d", &status.acLineStatus, &status.chargeStatus, &status.addInfoFlags,
                &status.lifePercent, &status.lifeTime) != 5)
        {
            return RESULT_NOT_OK;
        }
        sBattery = status;
        sBatteryAvailable = 1;
    }
    else if (strcmp(verb, "box") == 0 && n == 2 && strcmp(word, "plug") == 0
        && sscanf(command, "%*s %*s %59s %u %u", text, &a, &b) == 3)
    {
        memcpy(sBox.serialNumberText, text, sizeof(text));
        sBox.serialNumber = a;
        sBoxAddress = b;
        sBoxPlugged = 1;
        queueAddressSwitchEvent(RESULT_OK);
        queueBoxEvent(2);           /* detected */
    }
    else if (strcmp(verb, "box") == 0 && n == 2 && strcmp(word, "unplug") == 0)
    {
        sBoxPlugged = 0;
        queueAddressSwitchEvent(RESULT_NOT_CONNECTED);
        queueBoxEvent(8);           /* not detected */
    }
    else if (strcmp(verb, "box") == 0 && n == 2 && strcmp(word, "address") == 0
        && sscanf(command, "%*s %*s %u", &a) == 1 && sBoxPlugged)
    {
        sBoxAddress = a;
        queueAddressSwitchEvent(RESULT_OK);
        queueBoxEvent(1);           /* address changed */
    }
    else if (strcmp(verb, "box") == 0 && n == 2 && strcmp(word, "workarea") == 0
        && sscanf(command, "%*s %*s %lf %u", &distance, &a) == 2)
    {
        sBoxDistance = distance;
        sBoxZone = (int32_t)a;
        queueBoxEvent(9);           /* WAL update */
    }
    else if (strcmp(verb, "box") == 0 && n == 2 && strcmp(word, "event") == 0
        && sscanf(command, "%*s %*s %u", &a) == 1 && a >= 1 && a <= 9)
    {
        queueBoxEvent((int32_t)a);
    }
    else if (strcmp(verb, "box") == 0 && n == 2 && strcmp(word, "command") == 0)
    {
        snprintf(reply, (size_t)replySize, "%d", sBoxCommand);
    }
    else if (strcmp(verb, "card") == 0 && n == 2 && strcmp(word, "none") == 0)
    {
        int32_t event = 2;          /* card detached */
        if (sCardPresent)
        {
            push(&sRfidEvents, &event, sizeof(event));
        }
        sCardPresent = 0;
    }
    else if (strcmp(verb, "card") == 0 && n == 2 && strlen(word) == 16)
    {
        int32_t event = 1;          /* card attached */
        for (int i = 0; i < 8; i++)
        {
            if (sscanf(word + 2 * i, "%2x", &a) != 1)
            {
                return RESULT_NOT_OK;
            }
            sCardUid[i] = (uint8_t)a;
        }
        memset(sCardData, 0, sizeof(sCardData));
        sCardPresent = 1;
        push(&sRfidEvents, &event, sizeof(event));
    }
    else if (strcmp(verb, "rfidled") == 0)
    {
        snprintf(reply, (size_t)replySize, "%d", sRfidLed);
    }
    else
    {
        return simulateOpControl(command, reply, replySize);
    }
    return RESULT_OK;
}

EXPORT int32_t HWApiSimulate(const char *command, char *reply, int32_t replySize)
{
    if (command == NULL || reply == NULL || replySize <= 0)
    {
        return RESULT_NOT_OK;
    }
    reply[0] = '\0';
    lock();
    int32_t result = simulateDevice(command, reply, replySize);
    unlock();
    return result;
}
