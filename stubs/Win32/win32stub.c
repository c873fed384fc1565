/*
 * libwin32stub.so: a stand-in, on Mono on Linux, for the Win32 calls the project makes through
 * P/Invoke: the registry of Advapi32.dll (RegCreateKeyEx, RegOpenKeyEx, RegCloseKey,
 * RegQueryValueEx, RegSetValueEx, RegDeleteKey, RegDeleteValue, RegEnumKeyEx) and
 * the performance counter of kernel32.dll (QueryPerformanceCounter, QueryPerformanceFrequency),
 * and, to open the communication error log, kernel32's GetWindowsDirectory (the folder of this
 * library, where Win32.targets puts the Notepad.exe stand-in) and msvcrt's _spawnl.
 * The .dll.config files beside the assemblies map those library names here (Win32.targets).
 *
 * Each function has the signature of its DllImport (LorvoRa BaseRegistry and Time.Ticker,
 * QUATEVOJobs WxRegistry, BrabeRex CommStatusDlg): strings arrive as UTF-8 char*
 * (lengths count bytes, as the ANSI calls do), a key handle is 32 bits, the predefined roots are
 * 0x80000000..0x80000006 and an opened key is a small number from 1 up.
 *
 * Keys and values are kept in a plain text file, $WIN32STUB_REGISTRY, else ~/.win32stub-registry,
 * read at every call and rewritten after every change. One line "[ROOT\key\subkey]" per key,
 * then one line "name=type:hexdata" per value of that key; names escape %, =, [ and control
 * characters as %XX.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <dlfcn.h>
#include <libgen.h>
#include <pthread.h>
#include <spawn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/wait.h>
#include <time.h>
#include <unistd.h>

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define ERROR_MORE_DATA 234
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_KEY_DELETED 1018
#define REG_SZ 1
#define REG_CREATED_NEW_KEY 1
#define REG_OPENED_EXISTING_KEY 2

typedef struct { char *name; uint32_t type, len; unsigned char *data; } Value;
typedef struct { char *path; Value *vals; int nvals; } Key;
typedef struct { Key *keys; int nkeys; } Store;

static const char *roots[] = { "HKEY_CLASSES_ROOT", "HKEY_CURRENT_USER", "HKEY_LOCAL_MACHINE",
	"HKEY_USERS", "HKEY_PERFORMANCE_DATA", "HKEY_CURRENT_CONFIG", "HKEY_DYN_DATA" };
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static char **handles; /* handle h opens the key path handles[h-1]; NULL when free */
static int nhandles;

/* ---- the store file ---- */

static char *store_file(void)
{
	static char buf[4096];
	const char *env = getenv("WIN32STUB_REGISTRY"), *home = getenv("HOME");
	if (env && *env)
		return strcpy(buf, env);
	snprintf(buf, sizeof buf, "%s/.win32stub-registry", home && *home ? home : ".");
	return buf;
}

static void unescape(char *s)
{
	char *o = s;
	for (; *s; s++) {
		if (*s == '%' && isxdigit((unsigned char)s[1]) && isxdigit((unsigned char)s[2])) {
			char hex[3] = { s[1], s[2], 0 };
			*o++ = (char)strtol(hex, NULL, 16);
			s += 2;
		} else
			*o++ = *s;
	}
	*o = 0;
}

static void put_escaped(FILE *f, const char *s)
{
	for (; *s; s++) {
		unsigned char c = (unsigned char)*s;
		if (c < 0x20 || c == '%' || c == '=' || c == '[' || c == ']')
			fprintf(f, "%%%02X", c);
		else
			fputc(c, f);
	}
}

static Key *find_key(Store *s, const char *path)
{
	for (int i = 0; i < s->nkeys; i++)
		if (strcasecmp(s->keys[i].path, path) == 0)
			return &s->keys[i];
	return NULL;
}

static Key *add_key(Store *s, const char *path)
{
	s->keys = realloc(s->keys, (s->nkeys + 1) * sizeof(Key));
	Key *k = &s->keys[s->nkeys++];
	k->path = strdup(path);
	k->vals = NULL;
	k->nvals = 0;
	return k;
}

static Value *find_value(Key *k, const char *name)
{
	for (int i = 0; k && i < k->nvals; i++)
		if (strcasecmp(k->vals[i].name, name ? name : "") == 0)
			return &k->vals[i];
	return NULL;
}

static void load(Store *s)
{
	FILE *f = fopen(store_file(), "r");
	char *line = NULL;
	size_t cap = 0;
	ssize_t n;
	Key *k = NULL;
	s->keys = NULL;
	s->nkeys = 0;
	if (!f)
		return;
	while ((n = getline(&line, &cap, f)) > 0) {
		while (n > 0 && (line[n - 1] == '\n' || line[n - 1] == '\r'))
			line[--n] = 0;
		char *eq = strchr(line, '='), *colon = eq ? strchr(eq, ':') : NULL;
		if (line[0] == '[' && n > 1 && line[n - 1] == ']') {
			line[n - 1] = 0;
			unescape(line + 1);
			k = find_key(s, line + 1);
			if (!k)
				k = add_key(s, line + 1);
		} else if (k && eq && colon) {
			*eq = 0;
			unescape(line);
			k->vals = realloc(k->vals, (k->nvals + 1) * sizeof(Value));
			Value *v = &k->vals[k->nvals++];
			v->name = strdup(line);
			v->type = (uint32_t)strtoul(eq + 1, NULL, 10);
			v->len = (uint32_t)(strlen(colon + 1) / 2);
			v->data = malloc(v->len + 1);
			for (uint32_t i = 0; i < v->len; i++) {
				char hex[3] = { colon[1 + 2 * i], colon[2 + 2 * i], 0 };
				v->data[i] = (unsigned char)strtol(hex, NULL, 16);
			}
		}
	}
	free(line);
	fclose(f);
}

static int save(Store *s)
{
	char tmp[4200];
	snprintf(tmp, sizeof tmp, "%s.%d.tmp", store_file(), (int)getpid());
	FILE *f = fopen(tmp, "w");
	if (!f)
		return ERROR_ACCESS_DENIED;
	for (int i = 0; i < s->nkeys; i++) {
		Key *k = &s->keys[i];
		fputc('[', f);
		put_escaped(f, k->path);
		fputs("]\n", f);
		for (int j = 0; j < k->nvals; j++) {
			put_escaped(f, k->vals[j].name);
			fprintf(f, "=%u:", k->vals[j].type);
			for (uint32_t b = 0; b < k->vals[j].len; b++)
				fprintf(f, "%02x", k->vals[j].data[b]);
			fputc('\n', f);
		}
	}
	if (fclose(f) != 0 || rename(tmp, store_file()) != 0) {
		unlink(tmp);
		return ERROR_ACCESS_DENIED;
	}
	return ERROR_SUCCESS;
}

static void free_value(Value *v)
{
	free(v->name);
	free(v->data);
}

static void free_store(Store *s)
{
	for (int i = 0; i < s->nkeys; i++) {
		for (int j = 0; j < s->keys[i].nvals; j++)
			free_value(&s->keys[i].vals[j]);
		free(s->keys[i].vals);
		free(s->keys[i].path);
	}
	free(s->keys);
}

/* ---- handles and key paths ---- */

static const char *handle_path(uint32_t hKey)
{
	if (hKey >= 0x80000000u && hKey <= 0x80000006u)
		return roots[hKey - 0x80000000u];
	if (hKey >= 1 && (int)hKey <= nhandles)
		return handles[hKey - 1];
	return NULL;
}

static uint32_t new_handle(const char *path)
{
	int i = 0;
	while (i < nhandles && handles[i])
		i++;
	if (i == nhandles)
		handles = realloc(handles, ++nhandles * sizeof(char *));
	handles[i] = strdup(path);
	return (uint32_t)i + 1;
}

/* The key path of subKey under hKey ("ROOT\a\b"), empty parts dropped; NULL for a bad handle. */
static char *full_path(uint32_t hKey, const char *subKey)
{
	const char *base = handle_path(hKey);
	if (!base)
		return NULL;
	size_t n = strlen(base);
	char *path = malloc(n + (subKey ? strlen(subKey) : 0) + 2), *o = path + n;
	strcpy(path, base);
	for (const char *p = subKey; p && *p; p += *p ? 1 : 0) {
		size_t len = strcspn(p, "\\");
		if (len) {
			*o++ = '\\';
			memcpy(o, p, len);
			o += len;
		}
		p += len;
	}
	*o = 0;
	return path;
}

static int is_root(const char *path)
{
	return strchr(path, '\\') == NULL;
}

/* Index-th key directly below path, in the file's order. */
static Key *child_key(Store *s, const char *path, int index)
{
	size_t n = strlen(path);
	for (int i = 0; i < s->nkeys; i++) {
		const char *p = s->keys[i].path;
		if (strncasecmp(p, path, n) == 0 && p[n] == '\\' && !strchr(p + n + 1, '\\') && index-- == 0)
			return &s->keys[i];
	}
	return NULL;
}

static int copy_name(const char *name, char *buf, int *cch)
{
	int n = (int)strlen(name);
	if (!buf || !cch || n >= *cch)
		return ERROR_MORE_DATA;
	memcpy(buf, name, n + 1);
	*cch = n;
	return ERROR_SUCCESS;
}

/* Each call below runs under the lock on a freshly read store: begin() takes the lock and gives
 * the key path of subKey under hKey (NULL for a bad handle, lock released); end() frees, unlocks
 * and hands back ret. */
static char *begin(uint32_t hKey, const char *subKey, Store *s)
{
	pthread_mutex_lock(&lock);
	char *path = full_path(hKey, subKey);
	if (path)
		load(s);
	else
		pthread_mutex_unlock(&lock);
	return path;
}

static int end(Store *s, char *path, int ret)
{
	free_store(s);
	free(path);
	pthread_mutex_unlock(&lock);
	return ret;
}

/* ---- Advapi32 ---- */

int RegCreateKeyEx(uint32_t hKey, const char *lpSubKey, int reserved, char *keyClass, int ulOptions,
	int samDesired, void *securityAttributes, uint32_t *phkResult, uint32_t *disposition)
{
	Store s;
	char *path = begin(hKey, lpSubKey, &s);
	if (!path)
		return ERROR_INVALID_HANDLE;
	int ret = ERROR_SUCCESS;
	uint32_t disp = REG_OPENED_EXISTING_KEY;
	if (!is_root(path) && !find_key(&s, path)) {
		/* the key and every missing key above it */
		for (char *p = strchr(path, '\\'); p; p = strchr(p + 1, '\\')) {
			*p = 0;
			if (!is_root(path) && !find_key(&s, path))
				add_key(&s, path);
			*p = '\\';
		}
		add_key(&s, path);
		disp = REG_CREATED_NEW_KEY;
		ret = save(&s);
	}
	if (ret == ERROR_SUCCESS) {
		if (phkResult)
			*phkResult = new_handle(path);
		if (disposition)
			*disposition = disp;
	}
	return end(&s, path, ret);
}

int RegOpenKeyEx(uint32_t hKey, const char *lpSubKey, int ulOptions, int samDesired, uint32_t *phkResult)
{
	Store s;
	char *path = begin(hKey, lpSubKey, &s);
	if (!path)
		return ERROR_INVALID_HANDLE;
	if (!is_root(path) && !find_key(&s, path))
		return end(&s, path, ERROR_FILE_NOT_FOUND);
	if (phkResult)
		*phkResult = new_handle(path);
	return end(&s, path, ERROR_SUCCESS);
}

int RegCloseKey(uint32_t hKey)
{
	int ret = ERROR_SUCCESS;
	pthread_mutex_lock(&lock);
	if (hKey >= 1 && (int)hKey <= nhandles && handles[hKey - 1]) {
		free(handles[hKey - 1]);
		handles[hKey - 1] = NULL;
	} else if (!(hKey >= 0x80000000u && hKey <= 0x80000006u))
		ret = ERROR_INVALID_HANDLE;
	pthread_mutex_unlock(&lock);
	return ret;
}

int RegQueryValueEx(uint32_t hKey, const char *lpValueName, int lpReserved, int *lpType,
	unsigned char *lpData, int *lpcbData)
{
	Store s;
	char *path = begin(hKey, NULL, &s);
	if (!path)
		return ERROR_INVALID_HANDLE;
	Value *v = find_value(find_key(&s, path), lpValueName);
	if (!v)
		return end(&s, path, ERROR_FILE_NOT_FOUND);
	/* a string is answered with its terminating null, which the callers drop */
	int terminate = v->type == REG_SZ && (v->len == 0 || v->data[v->len - 1] != 0);
	int size = (int)v->len + terminate, ret = ERROR_SUCCESS;
	if (lpType)
		*lpType = (int)v->type;
	if (lpData && lpcbData && *lpcbData < size)
		ret = ERROR_MORE_DATA;
	else if (lpData) {
		memcpy(lpData, v->data, v->len);
		if (terminate)
			lpData[v->len] = 0;
	}
	if (lpcbData)
		*lpcbData = size;
	return end(&s, path, ret);
}

int RegSetValueEx(uint32_t hKey, const char *lpValueName, uint32_t Reserved, uint32_t dwType,
	const unsigned char *lpData, uint32_t cbData)
{
	Store s;
	char *path = begin(hKey, NULL, &s);
	if (!path)
		return ERROR_INVALID_HANDLE;
	Key *k = find_key(&s, path);
	if (!k && is_root(path))
		k = add_key(&s, path);
	if (!k)
		return end(&s, path, ERROR_KEY_DELETED);
	Value *v = find_value(k, lpValueName);
	if (!v) {
		k->vals = realloc(k->vals, (k->nvals + 1) * sizeof(Value));
		v = &k->vals[k->nvals++];
		v->name = strdup(lpValueName ? lpValueName : "");
	} else
		free(v->data);
	v->type = dwType;
	v->len = lpData ? cbData : 0;
	v->data = malloc(v->len + 1);
	if (v->len)
		memcpy(v->data, lpData, v->len);
	return end(&s, path, save(&s));
}

int RegDeleteKey(uint32_t hKey, const char *subKeyName)
{
	Store s;
	char *path = begin(hKey, subKeyName, &s);
	if (!path)
		return ERROR_INVALID_HANDLE;
	Key *k = find_key(&s, path);
	if (is_root(path) || (k && child_key(&s, path, 0)))
		return end(&s, path, ERROR_ACCESS_DENIED); /* as on Windows NT: a key with subkeys stays */
	if (!k)
		return end(&s, path, ERROR_FILE_NOT_FOUND);
	for (int j = 0; j < k->nvals; j++)
		free_value(&k->vals[j]);
	free(k->vals);
	free(k->path);
	memmove(k, k + 1, (size_t)(&s.keys[--s.nkeys] - k) * sizeof(Key));
	return end(&s, path, save(&s));
}

int RegDeleteValue(uint32_t hKey, const char *valueName)
{
	Store s;
	char *path = begin(hKey, NULL, &s);
	if (!path)
		return ERROR_INVALID_HANDLE;
	Key *k = find_key(&s, path);
	Value *v = find_value(k, valueName);
	if (!v)
		return end(&s, path, ERROR_FILE_NOT_FOUND);
	free_value(v);
	memmove(v, v + 1, (size_t)(&k->vals[--k->nvals] - v) * sizeof(Value));
	return end(&s, path, save(&s));
}

int RegEnumKeyEx(int hKey, int dwIndex, char *lpName, int *lpcName, int lpReserved, int lpClass,
	int lpcbClass, int lpftLastWriteTime)
{
	Store s;
	char *path = begin((uint32_t)hKey, NULL, &s);
	if (!path)
		return ERROR_INVALID_HANDLE;
	Key *k = dwIndex >= 0 ? child_key(&s, path, dwIndex) : NULL;
	if (!k)
		return end(&s, path, ERROR_NO_MORE_ITEMS);
	return end(&s, path, copy_name(strrchr(k->path, '\\') + 1, lpName, lpcName));
}

/* ---- kernel32: the monotonic clock in 100 ns ticks ---- */

int QueryPerformanceFrequency(int64_t *lpFrequency)
{
	if (!lpFrequency)
		return 0;
	*lpFrequency = 10000000;
	return 1;
}

int QueryPerformanceCounter(int64_t *lpPerformanceCount)
{
	struct timespec ts;
	if (!lpPerformanceCount || clock_gettime(CLOCK_MONOTONIC, &ts) != 0)
		return 0;
	*lpPerformanceCount = (int64_t)ts.tv_sec * 10000000 + ts.tv_nsec / 100;
	return 1;
}

/* ---- kernel32 and msvcrt: the Windows folder and starting a program ---- */

/* The folder of this library, where the Notepad.exe stand-in lies. Returns its length, or the size
 * the buffer needs (with the terminating NUL) when uSize is too small; 0 on failure. */
int GetWindowsDirectory(char *lpBuffer, int uSize)
{
	Dl_info info;
	char path[4096];
	if (!dladdr((void *)GetWindowsDirectory, &info) || !info.dli_fname)
		return 0;
	snprintf(path, sizeof path, "%s", info.dli_fname);
	char *dir = dirname(path);
	int len = (int)strlen(dir);
	if (!lpBuffer || uSize <= len)
		return len + 1;
	memcpy(lpBuffer, dir, (size_t)len + 1);
	return len;
}

/* Waits for a started program, so that none is left a zombie once it ends. */
static void *reap(void *pid)
{
	waitpid((pid_t)(intptr_t)pid, NULL, 0);
	return NULL;
}

/* _spawnl(mode, cmdname, arg0, arg1, NULL), as BrabeRex calls it: starts cmdname, a '\' read as
 * '/', with the arguments up to the first NULL, and does not wait (_P_NOWAIT). Returns the process
 * id, or -1 when the program cannot be started. */
int _spawnl(int mode, const char *cmdname, const char *arg0, const char *arg1, const char *arg2)
{
	char *argv[] = { (char *)arg0, (char *)arg1, (char *)arg2, NULL };
	char *cmd = strdup(cmdname ? cmdname : "");
	pid_t pid;
	for (char *c = cmd; *c; c++)
		if (*c == '\\')
			*c = '/';
	pthread_t reaper;
	int ret = posix_spawn(&pid, cmd, NULL, NULL, argv, environ);
	free(cmd);
	if (ret != 0)
		return -1;
	if (pthread_create(&reaper, NULL, reap, (void *)(intptr_t)pid) == 0)
		pthread_detach(reaper);
	return (int)pid;
}
