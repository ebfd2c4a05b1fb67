/* Stand-in for the Objective-C runtime of macOS (/usr/lib/libobjc.dylib): NSString, NSURL and NSArray
 * as plain C structs, answering the selectors that src/Cocoa.cs sends. */
#include <ctype.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct object {
	const char *cls;
	char *text;
	void **items;
	long count;
} object;

static object classes [] = { { "NSString" }, { "NSURL" }, { "NSArray" } };

typedef struct selector {
	struct selector *next;
	char name [];
} selector;

static selector *selectors;

/* The same name gives the same pointer. */
const char *sel_registerName (const char *name)
{
	selector *s;
	for (s = selectors; s; s = s->next) {
		if (!strcmp (s->name, name))
			return s->name;
	}
	s = malloc (sizeof *s + strlen (name) + 1);
	strcpy (s->name, name);
	s->next = selectors;
	selectors = s;
	return s->name;
}

object *objc_getClass (const char *name)
{
	for (int i = 0; i < 3; i++) {
		if (!strcmp (classes [i].cls, name))
			return &classes [i];
	}
	return NULL;
}

static object *make (const char *cls, char *text)
{
	object *o = calloc (1, sizeof *o);
	o->cls = cls;
	o->text = text;
	return o;
}

/* The file URL of a path: file:// and the path, percent-encoded. */
static char *file_url (const char *path)
{
	char *url = malloc (7 + 3 * strlen (path) + 1), *u = url + sprintf (url, "file://");
	for (; *path; path++) {
		unsigned char c = *path;
		if (isalnum (c) || strchr ("/-._~", c))
			*u++ = c;
		else
			u += sprintf (u, "%%%02X", c);
	}
	*u = 0;
	return url;
}

/* The path of a URL: without a file:// scheme, percent-decoded. */
static char *path_of (const char *url)
{
	if (!strncmp (url, "file://", 7))
		url += 7;
	char *path = malloc (strlen (url) + 1), *p = path;
	while (*url) {
		if (url [0] == '%' && isxdigit ((unsigned char)url [1]) && isxdigit ((unsigned char)url [2])) {
			char hex [3] = { url [1], url [2], 0 };
			*p++ = (char)strtol (hex, NULL, 16);
			url += 3;
		} else {
			*p++ = *url++;
		}
	}
	*p = 0;
	return path;
}

void *objc_msgSend (object *self, const char *op, ...)
{
	void *result = NULL;
	va_list ap;
	/* A message to nil gives nil. */
	if (!self)
		return NULL;
	va_start (ap, op);
	if (!strcmp (op, "alloc")) {
		result = make (self->cls, NULL);
	} else if (!strcmp (op, "initWithUTF8String:")) {
		self->text = strdup (va_arg (ap, const char *));
		result = self;
	} else if (!strcmp (op, "UTF8String")) {
		result = self->text;
	} else if (!strcmp (op, "fileURLWithPath:")) {
		result = make ("NSURL", file_url (va_arg (ap, object *)->text));
	} else if (!strcmp (op, "fileSystemRepresentation")) {
		result = path_of (self->text);
	} else if (!strcmp (op, "arrayWithObjects:count:")) {
		void **items = va_arg (ap, void **);
		int count = va_arg (ap, int);
		object *array = make ("NSArray", NULL);
		array->items = malloc (count * sizeof *items + 1);
		memcpy (array->items, items, count * sizeof *items);
		array->count = count;
		result = array;
	} else if (!strcmp (op, "count")) {
		result = (void *)self->count;
	} else if (!strcmp (op, "objectAtIndex:")) {
		result = self->items [va_arg (ap, unsigned long)];
	} else {
		fprintf (stderr, "objc: unknown selector %s\n", op);
	}
	va_end (ap);
	return result;
}
