/*
 * Stand-in for Windows' Remote Access Service (rasapi32.dll): the dial-up phonebook and modem
 * that these machines lack. It is not the real RAS. Its phonebook is an INI-style text file like
 * rasphone.pbk, named by the environment variable RASPHONEBOOK and read afresh at every call:
 *
 *   [Entry name]
 *   User=name        stored user name
 *   Password=secret  stored password
 *   Answer=busy      what the far end does when it is dialed now: connect (the default), busy,
 *                    noanswer, timeout, noresponse or nodialtone
 *
 * The far end accepts only the entry's User with its Password. RasDial returns
 * ERROR_CANNOT_FIND_PHONEBOOK_ENTRY at once for an entry that the phonebook lacks; else it dials
 * on a thread of its own for about a second and tells the outcome to a RasDialFunc1 notifier.
 * While a connection stands, its entry is read again about once a second: when the entry is gone, or its Answer is no
 * longer connect, the far end has hung up. It keeps a table of connections. RasHangUp ends one and signals the events that
 * RasConnectionNotification registered for it, through SetEvent of the kernel32 stand-in, which is
 * preloaded. It prints a line to standard error for each thing that the real one would do to the
 * line. Strings are ANSI (char), as Mono marshals CharSet.Auto.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define RAS_MaxEntryName 256
#define UNLEN 256
#define PWLEN 256
#define MAX_CONNECTIONS 64
#define MAX_EVENTS 8
#define RASCN_Disconnection 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define WM_RASDIALEVENT 0xCCCD
#define RASCS_ConnectDevice 2
#define RASCS_Connected 0x2000
#define ERROR_BUFFER_TOO_SMALL 603
#define ERROR_CANNOT_FIND_PHONEBOOK_ENTRY 623
#define ERROR_LINE_BUSY 676
#define ERROR_NO_ANSWER 678
#define ERROR_NO_DIALTONE 680
#define ERROR_AUTHENTICATION_FAILURE 691
#define ERROR_PPP_TIMEOUT 718
#define ERROR_PPP_NO_RESPONSE 721

static const struct { const char *answer; int error; const char *text; } outcomes[] =
{
	{ "busy", ERROR_LINE_BUSY, "The line is busy." },
	{ "noanswer", ERROR_NO_ANSWER, "The remote computer did not answer." },
	{ "nodialtone", ERROR_NO_DIALTONE, "There is no dial tone." },
	{ "timeout", ERROR_PPP_TIMEOUT, "The remote computer did not respond in time." },
	{ "noresponse", ERROR_PPP_NO_RESPONSE, "The remote computer does not respond." },
	{ NULL, ERROR_AUTHENTICATION_FAILURE, "The user name or password was refused." },
	{ NULL, ERROR_CANNOT_FIND_PHONEBOOK_ENTRY, "The phonebook entry was not found." },
	{ NULL, ERROR_BUFFER_TOO_SMALL, "The buffer is too small." },
	{ NULL, ERROR_INVALID_HANDLE, "The connection handle is invalid." },
};

typedef struct
{
	int dwSize;
	char szEntryName[RAS_MaxEntryName + 1];
} RASENTRYNAME;

typedef struct
{
	int dwSize;
	char szEntryName[RAS_MaxEntryName + 1];
	char szPhoneNumber[128 + 1];
	char szCallbackNumber[128 + 1];
	char szUserName[UNLEN + 1];
	char szPassword[PWLEN + 1];
	char szDomain[15 + 1];
	int dwSubEntry;
	void *dwCallbackId;
} RASDIALPARAMS;

typedef struct
{
	char name[RAS_MaxEntryName + 1];
	char user[UNLEN + 1];
	char password[PWLEN + 1];
	char answer[32];
} Entry;

typedef void (*RasDialFunc1)(void *hrasconn, unsigned int msg, int state, int error, int extendedError);

typedef struct
{
	uintptr_t handle;        /* 0: ended */
	int dialing;             /* its dial thread still runs */
	char entry[RAS_MaxEntryName + 1];
	char user[UNLEN + 1];
	char password[PWLEN + 1];
	RasDialFunc1 notifier;
	void *events[MAX_EVENTS];
	int eventCount;
} Connection;

int SetEvent(void *event);   /* kernel32 stand-in */

static Connection connections[MAX_CONNECTIONS];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t hungUp = PTHREAD_COND_INITIALIZER;
static uintptr_t lastHandle;

static void note(const char *entry, const char *what)
{
	time_t now = time(NULL);
	char at[32];
	strftime(at, sizeof at, "%H:%M:%S", localtime(&now));
	fprintf(stderr, "rasapi32 stand-in %s: %s: %s\n", at, entry, what);
}

/* Call with the lock held. */
static Connection *connection(void *handle)
{
	for ( int i = 0; handle && i < MAX_CONNECTIONS; i++ )
		if ( connections[i].handle == (uintptr_t)handle ) return &connections[i];
	return NULL;
}

/* Ends a connection and signals its registered events. Call with the lock held. */
static void end_connection(Connection *c, const char *why)
{
	note(c->entry, why);
	for ( int i = 0; i < c->eventCount; i++ ) SetEvent(c->events[i]);
	c->handle = 0;
	pthread_cond_broadcast(&hungUp);
}

/* Reads the phonebook into a new array (free it); returns the number of entries. */
static int read_phonebook(Entry **out)
{
	const char *path = getenv("RASPHONEBOOK");
	FILE *f = path ? fopen(path, "r") : NULL;
	char line[1024];
	int n = 0;
	Entry *e = NULL;
	*out = NULL;
	if ( !f ) return 0;
	while ( fgets(line, sizeof line, f) )
	{
		line[strcspn(line, "\r\n")] = 0;
		char *eq = strchr(line, '=');
		if ( line[0] == '[' && strchr(line, ']') )
		{
			e = realloc(e, (n + 1) * sizeof(Entry));
			memset(&e[n], 0, sizeof(Entry));
			*strchr(line, ']') = 0;
			snprintf(e[n++].name, RAS_MaxEntryName + 1, "%s", line + 1);
		}
		else if ( n > 0 && eq )
		{
			*eq = 0;
			if ( !strcmp(line, "User") ) snprintf(e[n - 1].user, UNLEN + 1, "%s", eq + 1);
			else if ( !strcmp(line, "Password") ) snprintf(e[n - 1].password, PWLEN + 1, "%s", eq + 1);
			else if ( !strcmp(line, "Answer") ) snprintf(e[n - 1].answer, sizeof e[n - 1].answer, "%s", eq + 1);
		}
	}
	fclose(f);
	*out = e;
	return n;
}

/* Finds the named entry; returns 0 when the phonebook has no such entry. */
static int find_entry(const char *name, Entry *found)
{
	Entry *e;
	int n = read_phonebook(&e), ok = 0;
	for ( int i = 0; i < n && !ok; i++ )
		if ( !strcmp(e[i].name, name) ) { *found = e[i]; ok = 1; }
	free(e);
	return ok;
}

int RasEnumEntries(const char *reserved, const char *phonebook, RASENTRYNAME *buf, int *lpcb, int *lpcEntries)
{
	Entry *e;
	int n = read_phonebook(&e), need = n * (int)sizeof(RASENTRYNAME);
	*lpcEntries = n;
	if ( *lpcb < need )
	{
		*lpcb = need;
		free(e);
		return ERROR_BUFFER_TOO_SMALL;
	}
	for ( int i = 0; i < n; i++ )
	{
		buf[i].dwSize = sizeof(RASENTRYNAME);
		strcpy(buf[i].szEntryName, e[i].name);
	}
	free(e);
	return 0;
}

int RasGetEntryDialParams(const char *phonebook, RASDIALPARAMS *p, int *lpfPassword)
{
	Entry e;
	if ( !find_entry(p->szEntryName, &e) ) return ERROR_CANNOT_FIND_PHONEBOOK_ENTRY;
	strcpy(p->szUserName, e.user);
	*lpfPassword = e.password[0] != 0;
	return 0;
}

int RasConnectionNotification(void *handle, void *event, int flags)
{
	pthread_mutex_lock(&lock);
	Connection *c = connection(handle);
	if ( c && (flags & RASCN_Disconnection) && c->eventCount < MAX_EVENTS ) c->events[c->eventCount++] = event;
	pthread_mutex_unlock(&lock);
	return c ? 0 : ERROR_INVALID_HANDLE;
}

int RasHangUp(void *handle)
{
	pthread_mutex_lock(&lock);
	Connection *c = connection(handle);
	if ( c ) end_connection(c, "hung up");
	pthread_mutex_unlock(&lock);
	return c ? 0 : ERROR_INVALID_HANDLE;
}

/* What the far end of the entry does now: 0 to answer, else the error. */
static int far_end(const char *name, Entry *e)
{
	if ( !find_entry(name, e) ) return ERROR_CANNOT_FIND_PHONEBOOK_ENTRY;
	for ( int i = 0; outcomes[i].answer; i++ )
		if ( !strcmp(e->answer, outcomes[i].answer) ) return outcomes[i].error;
	return 0;
}

/* Waits about a second; returns 0 when the connection was hung up meanwhile. Call with the lock held. */
static int still_up(Connection *c, uintptr_t handle)
{
	struct timespec until;
	clock_gettime(CLOCK_REALTIME, &until);
	until.tv_sec += 1;
	while ( c->handle == handle && pthread_cond_timedwait(&hungUp, &lock, &until) == 0 ) ;
	return c->handle == handle;
}

/* Watches a standing connection for the far end hanging up. It calls no managed code, so Mono
 * does not wait for it when the program ends with the connection up. */
static void *watch_thread(void *arg)
{
	Connection *c = arg;
	Entry e;
	pthread_mutex_lock(&lock);
	uintptr_t handle = c->handle;
	while ( handle && still_up(c, handle) )
		if ( far_end(c->entry, &e) ) end_connection(c, "line dropped: the far end hung up");
	c->dialing = 0;
	pthread_mutex_unlock(&lock);
	return NULL;
}

static void *dial_thread(void *arg)
{
	Connection *c = arg;
	uintptr_t handle = c->handle;
	char line[64];
	Entry e;
	pthread_t watcher;
	int error = 1;
	pthread_mutex_lock(&lock);
	c->notifier((void *)handle, WM_RASDIALEVENT, RASCS_ConnectDevice, 0, 0);
	if ( still_up(c, handle) )
	{
		error = far_end(c->entry, &e);
		if ( !error && (strcmp(c->user, e.user) || strcmp(c->password, e.password)) ) error = ERROR_AUTHENTICATION_FAILURE;
		snprintf(line, sizeof line, error ? "failed with error %d" : "connected", error);
		note(c->entry, line);
		c->notifier((void *)handle, WM_RASDIALEVENT, error ? RASCS_ConnectDevice : RASCS_Connected, error, 0);
	}
	if ( error || pthread_create(&watcher, NULL, watch_thread, c) ) c->dialing = 0;
	else pthread_detach(watcher);
	pthread_mutex_unlock(&lock);
	return NULL;
}

int RasDial(void *extensions, const char *phonebook, RASDIALPARAMS *p, int notifierType, RasDialFunc1 notifier, void **lphRasConn)
{
	pthread_t thread;
	Connection *c = NULL;
	Entry e;
	if ( !find_entry(p->szEntryName, &e) ) return ERROR_CANNOT_FIND_PHONEBOOK_ENTRY;
	pthread_mutex_lock(&lock);
	for ( int i = 0; i < MAX_CONNECTIONS && !c; i++ )
		if ( !connections[i].handle && !connections[i].dialing ) c = &connections[i];
	if ( c )
	{
		memset(c, 0, sizeof *c);
		c->handle = ++lastHandle;
		c->dialing = 1;
		strcpy(c->entry, p->szEntryName);
		strcpy(c->user, p->szUserName);
		strcpy(c->password, p->szPassword);
		c->notifier = notifier;
		*lphRasConn = (void *)c->handle;
		note(c->entry, "dialing");
		pthread_create(&thread, NULL, dial_thread, c);
		pthread_detach(thread);
	}
	pthread_mutex_unlock(&lock);
	return c ? 0 : ERROR_INVALID_PARAMETER;
}

int RasGetErrorString(unsigned int error, char *text, int size)
{
	for ( unsigned int i = 0; i < sizeof outcomes / sizeof outcomes[0]; i++ )
		if ( outcomes[i].error == (int)error )
		{
			snprintf(text, size, "%s", outcomes[i].text);
			return 0;
		}
	return ERROR_INVALID_PARAMETER;
}
