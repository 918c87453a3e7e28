/*
 * Stand-in for Windows' Remote Access Service (rasapi32.dll): the dial-up phonebook and modem
 * that these machines lack. It is not the real RAS. Its phonebook is an INI-style text file like
 * rasphone.pbk, named by the environment variable RASPHONEBOOK and read afresh at every call:
 *
 *   [Entry name]
 *   User=name        stored user name
 *   Password=secret  stored password
 *
 * It keeps a table of connections. RasHangUp ends one and signals the events that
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
#define ERROR_BUFFER_TOO_SMALL 603
#define ERROR_CANNOT_FIND_PHONEBOOK_ENTRY 623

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
} Entry;

typedef struct
{
	uintptr_t handle;        /* 0: the slot is free */
	char entry[RAS_MaxEntryName + 1];
	void *events[MAX_EVENTS];
	int eventCount;
} Connection;

int SetEvent(void *event);   /* kernel32 stand-in */

static Connection connections[MAX_CONNECTIONS];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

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
