/*
 * Stand-in for the Windows kernel's waitable timers, events, thread-pool waits and power requests
 * (kernel32.dll), which these machines lack. It is not the real kernel: it holds only the calls
 * that AutoWakeUp makes, and prints a line to standard error for each thing that the real one would
 * do to the machine. Mono maps kernel32.dll to the process's own symbols, so it is preloaded:
 * LD_PRELOAD=stubs/libkernel32.so. As in Windows, each thread has its own execution state, and the
 * machine stays awake while any thread holds ES_SYSTEM_REQUIRED; CallNtPowerInformation, which Windows
 * has in powrprof.dll, tells the machine's state.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <time.h>

#define MAX_OBJECTS 256
#define FILETIME_UNIX_EPOCH 116444736000000000LL
#define ES_SYSTEM_REQUIRED 1
#define SystemExecutionState 16   /* CallNtPowerInformation level */

enum { FREE, TIMER, EVENT, WAIT };

typedef void (*WaitOrTimerCallback)(void *context, int timerOrWaitFired);

typedef struct
{
	int kind;
	int signalled, autoReset;
	int armed;               /* timer: set and not yet due */
	struct timespec due;     /* timer: when it is signalled */
	/* wait */
	int object;              /* the handle it waits on */
	WaitOrTimerCallback callback;
	void *context;
	int unregistered, done;
} Object;

static Object objects[MAX_OBJECTS];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t changed = PTHREAD_COND_INITIALIZER;
static __thread unsigned int executionState;   /* this thread's */
static int systemRequired;                     /* threads that hold ES_SYSTEM_REQUIRED */

/* A handle is the slot's index plus one, so 0 stays the null handle. Call with the lock held. */
static uintptr_t new_object(int kind)
{
	for ( int i = 0; i < MAX_OBJECTS; i++ )
		if ( objects[i].kind == FREE )
		{
			objects[i] = (Object){ .kind = kind };
			return i + 1;
		}
	return 0;
}

static Object *object(uintptr_t handle, int kind)
{
	return handle >= 1 && handle <= MAX_OBJECTS && objects[handle - 1].kind == kind ? &objects[handle - 1] : NULL;
}

static void note(const char *what)
{
	time_t now = time(NULL);
	char at[32];
	strftime(at, sizeof at, "%H:%M:%S", localtime(&now));
	fprintf(stderr, "kernel32 stand-in %s: %s\n", at, what);
}

unsigned int SetThreadExecutionState(unsigned int flags)
{
	char line[96];
	pthread_mutex_lock(&lock);
	unsigned int previous = executionState;
	systemRequired += (int)(flags & ES_SYSTEM_REQUIRED) - (int)(previous & ES_SYSTEM_REQUIRED);
	executionState = flags;
	snprintf(line, sizeof line, "execution state of a thread set to 0x%08X; %s", flags,
	         systemRequired ? "the machine stays awake" : "the machine may sleep");
	pthread_mutex_unlock(&lock);
	note(line);
	return previous;
}

/* Only SystemExecutionState: ES_SYSTEM_REQUIRED while any thread holds it. */
int CallNtPowerInformation(int level, void *input, unsigned int inputLength, unsigned int *output, unsigned int outputLength)
{
	if ( level != SystemExecutionState || outputLength < sizeof *output ) return -1;
	pthread_mutex_lock(&lock);
	*output = systemRequired ? ES_SYSTEM_REQUIRED : 0;
	pthread_mutex_unlock(&lock);
	return 0;
}

void *CreateWaitableTimer(void *attributes, int manualReset, const char *name)
{
	pthread_mutex_lock(&lock);
	uintptr_t h = new_object(TIMER);
	if ( h ) objects[h - 1].autoReset = !manualReset;
	pthread_mutex_unlock(&lock);
	return (void *)h;
}

/* A positive due time is an absolute UTC FILETIME (100-ns units since 1601), a negative one is relative. */
int SetWaitableTimer(void *timer, const int64_t *dueTime, int period, void *completion, void *argument, int resume)
{
	struct timespec due;
	if ( *dueTime >= 0 )
	{
		int64_t sinceEpoch = *dueTime - FILETIME_UNIX_EPOCH;
		due.tv_sec = sinceEpoch / 10000000;
		due.tv_nsec = sinceEpoch % 10000000 * 100;
	}
	else
	{
		clock_gettime(CLOCK_REALTIME, &due);
		int64_t ns = due.tv_nsec - *dueTime * 100;
		due.tv_sec += ns / 1000000000;
		due.tv_nsec = ns % 1000000000;
	}
	pthread_mutex_lock(&lock);
	Object *t = object((uintptr_t)timer, TIMER);
	if ( t )
	{
		t->due = due;
		t->armed = 1;
		t->signalled = 0;
		pthread_cond_broadcast(&changed);
	}
	pthread_mutex_unlock(&lock);
	if ( t )
	{
		char line[64], at[32];
		strftime(at, sizeof at, "%Y-%m-%d %H:%M:%S", localtime(&due.tv_sec));
		snprintf(line, sizeof line, "wake-up timer armed for %s", at);
		note(line);
	}
	return t != NULL;
}

int CancelWaitableTimer(void *timer)
{
	pthread_mutex_lock(&lock);
	Object *t = object((uintptr_t)timer, TIMER);
	int wasArmed = t && t->armed;
	if ( t ) t->armed = 0;
	pthread_mutex_unlock(&lock);
	if ( wasArmed ) note("wake-up timer cancelled");
	return t != NULL;
}

int CloseHandle(void *handle)
{
	pthread_mutex_lock(&lock);
	Object *o = object((uintptr_t)handle, TIMER);
	if ( !o ) o = object((uintptr_t)handle, EVENT);
	if ( o ) o->kind = FREE;
	pthread_cond_broadcast(&changed);
	pthread_mutex_unlock(&lock);
	return o != NULL;
}

void *CreateEvent(void *attributes, int manualReset, int initialState, const char *name)
{
	pthread_mutex_lock(&lock);
	uintptr_t h = new_object(EVENT);
	if ( h )
	{
		objects[h - 1].autoReset = !manualReset;
		objects[h - 1].signalled = initialState;
	}
	pthread_mutex_unlock(&lock);
	return (void *)h;
}

int SetEvent(void *event)
{
	pthread_mutex_lock(&lock);
	Object *e = object((uintptr_t)event, EVENT);
	if ( e )
	{
		e->signalled = 1;
		pthread_cond_broadcast(&changed);
	}
	pthread_mutex_unlock(&lock);
	return e != NULL;
}

static void *wait_thread(void *arg)
{
	uintptr_t h = (uintptr_t)arg;
	Object *w = &objects[h - 1];
	int fired = 0;
	pthread_mutex_lock(&lock);
	while ( !w->unregistered && !fired )
	{
		Object *o = object(w->object, TIMER);
		if ( !o ) o = object(w->object, EVENT);
		struct timespec now;
		clock_gettime(CLOCK_REALTIME, &now);
		if ( o && o->kind == TIMER && o->armed && (now.tv_sec > o->due.tv_sec ||
		     (now.tv_sec == o->due.tv_sec && now.tv_nsec >= o->due.tv_nsec)) )
		{
			o->armed = 0;
			o->signalled = 1;
			note("wake-up timer fired: waking the machine");
		}
		if ( o && o->signalled )
		{
			if ( o->autoReset ) o->signalled = 0;
			fired = 1;
		}
		else if ( o && o->kind == TIMER && o->armed ) pthread_cond_timedwait(&changed, &lock, &o->due);
		else pthread_cond_wait(&changed, &lock);
	}
	pthread_mutex_unlock(&lock);
	if ( fired ) w->callback(w->context, 0);
	pthread_mutex_lock(&lock);
	w->done = 1;
	if ( w->unregistered ) w->kind = FREE;
	pthread_mutex_unlock(&lock);
	return NULL;
}

/* Waits on a thread of its own and calls the callback once; the form passes INFINITE and WT_EXECUTEONLYONCE. */
int RegisterWaitForSingleObject(void **newWait, void *handle, WaitOrTimerCallback callback, void *context,
                                unsigned int milliseconds, unsigned int flags)
{
	pthread_t thread;
	pthread_mutex_lock(&lock);
	uintptr_t h = new_object(WAIT);
	if ( h )
	{
		objects[h - 1].object = (uintptr_t)handle;
		objects[h - 1].callback = callback;
		objects[h - 1].context = context;
	}
	pthread_mutex_unlock(&lock);
	*newWait = (void *)h;
	if ( !h || pthread_create(&thread, NULL, wait_thread, (void *)h) ) return 0;
	pthread_detach(thread);
	return 1;
}

/* Stops a wait without blocking; a wait whose callback is running frees itself when it returns. */
int UnregisterWait(void *wait)
{
	pthread_mutex_lock(&lock);
	Object *w = object((uintptr_t)wait, WAIT);
	if ( w )
	{
		w->unregistered = 1;
		if ( w->done ) w->kind = FREE;
		pthread_cond_broadcast(&changed);
	}
	pthread_mutex_unlock(&lock);
	return w != NULL;
}
