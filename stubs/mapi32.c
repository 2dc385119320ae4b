/*
 * Stand-in for the system's mail interface (Simple MAPI, MAPI32.DLL), which cannot be had here.
 * MAPISendMail writes the message as a text file "mapi-<unique>.eml.txt" into $MAIL_OUTBOX
 * (else $TMPDIR, else /tmp; the folder is made if missing):
 *   Von: MAPI / An:|CC:|BCC: <recipient> (one line each) / Betreff: / Anhang: <path> (each) /
 *   Dialog: ja|nein / empty line / text.
 * Returns MAPI's codes: 0 success, 2 the file could not be written, 11 an attachment is missing
 * (nothing is written then), 17 no message.
 * Built with: gcc -shared -fPIC -o libMAPI32.DLL.so mapi32.c
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

typedef uint32_t ULONG;

typedef struct {
	ULONG ulReserved;
	ULONG ulRecipClass;
	char *lpszName;
	char *lpszAddress;
	ULONG ulEIDSize;
	void *lpEntryID;
} MapiRecipDesc;

typedef struct {
	ULONG ulReserved;
	ULONG flFlags;
	ULONG nPosition;
	char *lpszPathName;
	char *lpszFileName;
	void *lpFileType;
} MapiFileDesc;

typedef struct {
	ULONG ulReserved;
	char *lpszSubject;
	char *lpszNoteText;
	char *lpszMessageType;
	char *lpszDateReceived;
	char *lpszConversationID;
	ULONG flFlags;
	MapiRecipDesc *lpOriginator;
	ULONG nRecipCount;
	MapiRecipDesc *lpRecips;
	ULONG nFileCount;
	MapiFileDesc *lpFiles;
} MapiMessage;

#define SUCCESS_SUCCESS 0
#define MAPI_E_FAILURE 2
#define MAPI_E_ATTACHMENT_NOT_FOUND 11
#define MAPI_E_INVALID_MESSAGE 17
#define MAPI_DIALOG 0x8

static const char *text(const char *s)
{
	return s ? s : "";
}

/* Legt den Ordner samt fehlender Oberordner an. */
static void ordner_anlegen(char *pfad)
{
	char *p;
	for (p = pfad + 1; *p; p++) {
		if (*p == '/') {
			*p = 0;
			mkdir(pfad, 0777);
			*p = '/';
		}
	}
	mkdir(pfad, 0777);
}

ULONG MAPISendMail(uintptr_t lhSession, uintptr_t ulUIParam, MapiMessage *lpMessage, ULONG flFlags, ULONG ulReserved)
{
	static unsigned zaehler = 0;
	char ordner[4096], datei[4200], zeit[32];
	const char *o;
	time_t jetzt = time(NULL);
	FILE *f = NULL;
	ULONG i;
	int ok;

	(void)lhSession; (void)ulUIParam; (void)ulReserved;
	if (lpMessage == NULL)
		return MAPI_E_INVALID_MESSAGE;
	for (i = 0; i < lpMessage->nFileCount; i++) {
		if (lpMessage->lpFiles[i].lpszPathName == NULL || access(lpMessage->lpFiles[i].lpszPathName, F_OK) != 0)
			return MAPI_E_ATTACHMENT_NOT_FOUND;
	}

	o = getenv("MAIL_OUTBOX");
	if (o == NULL || *o == 0)
		o = getenv("TMPDIR");
	if (o == NULL || *o == 0)
		o = "/tmp";
	snprintf(ordner, sizeof ordner, "%s", o);
	ordner_anlegen(ordner);

	strftime(zeit, sizeof zeit, "%Y%m%d-%H%M%S", localtime(&jetzt));
	while (f == NULL) {
		snprintf(datei, sizeof datei, "%s/mapi-%s-%d-%u.eml.txt", ordner, zeit, (int)getpid(), zaehler++);
		f = fopen(datei, "wx");
		if (f == NULL && errno != EEXIST)
			return MAPI_E_FAILURE;
	}

	fprintf(f, "Von: MAPI\n");
	for (i = 0; i < lpMessage->nRecipCount; i++) {
		MapiRecipDesc *r = &lpMessage->lpRecips[i];
		const char *art = r->ulRecipClass == 2 ? "CC" : r->ulRecipClass == 3 ? "BCC" : r->ulRecipClass == 1 ? "An" : NULL;
		if (art)
			fprintf(f, "%s: %s\n", art, r->lpszAddress && *r->lpszAddress ? r->lpszAddress : text(r->lpszName));
	}
	fprintf(f, "Betreff: %s\n", text(lpMessage->lpszSubject));
	for (i = 0; i < lpMessage->nFileCount; i++)
		fprintf(f, "Anhang: %s\n", lpMessage->lpFiles[i].lpszPathName);
	fprintf(f, "Dialog: %s\n\n%s", (flFlags & MAPI_DIALOG) ? "ja" : "nein", text(lpMessage->lpszNoteText));
	ok = !ferror(f);
	if (fclose(f) != 0 || !ok) {
		remove(datei);
		return MAPI_E_FAILURE;
	}
	return SUCCESS_SUCCESS;
}
