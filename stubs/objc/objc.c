/* Stands in for the iOS toolkit's Objective-C runtime: the method table behind the four functions the design server imports. */
#include <stdlib.h>
#include <pthread.h>

typedef struct method {
	void *sel;
	void *imp;
	struct method *next;
} method;

typedef struct klass {
	struct klass *super;
	method *methods[2]; /* 0: instance methods, 1: class methods */
} klass;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

void *standin_class_new (void *super)
{
	klass *k = calloc (1, sizeof (klass));
	k->super = super;
	return k;
}

void *standin_class_get_super (void *cls)
{
	return cls ? ((klass *) cls)->super : NULL;
}

void standin_class_add_method (void *cls, void *sel, void *imp, int class_method)
{
	method *m = calloc (1, sizeof (method));
	m->sel = sel;
	m->imp = imp;
	pthread_mutex_lock (&lock);
	m->next = ((klass *) cls)->methods [class_method];
	((klass *) cls)->methods [class_method] = m;
	pthread_mutex_unlock (&lock);
}

static method *lookup (klass *k, void *sel, int class_method)
{
	method *m;
	pthread_mutex_lock (&lock);
	for (; k; k = k->super) {
		for (m = k->methods [class_method]; m; m = m->next)
			if (m->sel == sel) {
				pthread_mutex_unlock (&lock);
				return m;
			}
	}
	pthread_mutex_unlock (&lock);
	return NULL;
}

void *class_getInstanceMethod (void *cls, void *sel)
{
	return lookup (cls, sel, 0);
}

void *class_getClassMethod (void *cls, void *sel)
{
	return lookup (cls, sel, 1);
}

void *method_getImplementation (void *m)
{
	return m ? ((method *) m)->imp : NULL;
}

void *method_setImplementation (void *m, void *imp)
{
	void *old;
	if (!m)
		return NULL;
	pthread_mutex_lock (&lock);
	old = ((method *) m)->imp;
	((method *) m)->imp = imp;
	pthread_mutex_unlock (&lock);
	return old;
}
