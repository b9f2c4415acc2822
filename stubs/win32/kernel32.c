/*
 * Stand-in for the Windows library kernel32.dll on Linux (Mono).
 * It gives the file search calls that Support/FileEntry P/Invokes: FindFirstFile, FindFirstFileEx,
 * FindNextFile and FindClose, done with scandir, fnmatch and stat. Each match fills the
 * FindData record the C# side declares (WIN32_FIND_DATA layout, CharSet.Auto: Mono passes names as
 * UTF-8 here). Built into libkernel32.so beside AlteNix.exe and mapped by <dllmap> in its .config.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <fnmatch.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>

#define INVALID_HANDLE_VALUE ((void *) -1)
#define FILE_ATTRIBUTE_READONLY 0x01
#define FILE_ATTRIBUTE_HIDDEN 0x02
#define FILE_ATTRIBUTE_DIRECTORY 0x10
#define FILE_ATTRIBUTE_NORMAL 0x80
#define FIND_FIRST_EX_CASE_SENSITIVE 1
#define FIND_EX_SEARCH_LIMIT_TO_DIRECTORIES 1
/* Seconds from 1601-01-01 (FILETIME start) to 1970-01-01. */
#define EPOCH_DIFFERENCE 11644473600LL

/* Same field order and sizes as Support.FindData (318 bytes, 4-byte aligned). */
typedef struct {
	uint32_t attributes;
	uint32_t creationTimeLow;
	uint32_t creationTimeHigh;
	uint32_t lastAccessTimeLow;
	uint32_t lastAccessTimeHigh;
	uint32_t lastWriteTimeLow;
	uint32_t lastWriteTimeHigh;
	uint32_t sizeHigh;
	uint32_t sizeLow;
	int32_t reserved0;
	int32_t reserved1;
	char fileName[260];
	char alternateFileName[14];
} FindData;

/* What a find handle points at: the folder's names (read at the first call, in NTFS-like order,
 * letters compared without case), the next one to look at, and what a name must match. */
typedef struct {
	struct dirent **names;
	int count;
	int next;
	char *folder;
	char *pattern;
	int matchFlags;
	int directoriesOnly;
} FindState;

static int compare_names(const struct dirent **a, const struct dirent **b)
{
	int result = strcasecmp((*a)->d_name, (*b)->d_name);

	return result != 0 ? result : strcmp((*a)->d_name, (*b)->d_name);
}

static void to_filetime(struct timespec t, uint32_t *low, uint32_t *high)
{
	uint64_t ticks = (uint64_t) (t.tv_sec + EPOCH_DIFFERENCE) * 10000000ULL + (uint64_t) t.tv_nsec / 100;
	*low = (uint32_t) ticks;
	*high = (uint32_t) (ticks >> 32);
}

/* Windows patterns: "*.*" matches every name, and "name.*" also matches "name" without extension. */
static int name_matches(const FindState *state, const char *name)
{
	size_t length;
	char *shorter;
	int result;

	if (fnmatch(state->pattern, name, state->matchFlags) == 0)
		return 1;
	length = strlen(state->pattern);
	if (length < 2 || strcmp(state->pattern + length - 2, ".*") != 0)
		return 0;
	shorter = strndup(state->pattern, length - 2);
	result = fnmatch(shorter[0] ? shorter : "*", name, state->matchFlags) == 0;
	free(shorter);
	return result;
}

/* Fills data from the next folder entry that matches; 0 when the folder has no more. */
static int read_next(FindState *state, FindData *data)
{
	struct dirent *entry;
	struct stat info;
	char *full;
	int found;
	uint64_t size;

	while (state->next < state->count) {
		entry = state->names[state->next++];
		if (!name_matches(state, entry->d_name))
			continue;
		full = malloc(strlen(state->folder) + strlen(entry->d_name) + 2);
		strcpy(full, state->folder);
		strcat(full, "/");
		strcat(full, entry->d_name);
		found = stat(full, &info) == 0 || lstat(full, &info) == 0;
		free(full);
		if (!found)
			continue;
		if (state->directoriesOnly && !S_ISDIR(info.st_mode))
			continue;

		memset(data, 0, sizeof(FindData));
		if (S_ISDIR(info.st_mode))
			data->attributes |= FILE_ATTRIBUTE_DIRECTORY;
		if (!(info.st_mode & S_IWUSR))
			data->attributes |= FILE_ATTRIBUTE_READONLY;
		if (entry->d_name[0] == '.' && strcmp(entry->d_name, ".") != 0 && strcmp(entry->d_name, "..") != 0)
			data->attributes |= FILE_ATTRIBUTE_HIDDEN;
		if (data->attributes == 0)
			data->attributes = FILE_ATTRIBUTE_NORMAL;
		/* Linux keeps no creation time: the older of change and write time stands in for it. */
		to_filetime(info.st_ctim.tv_sec < info.st_mtim.tv_sec ? info.st_ctim : info.st_mtim,
			&data->creationTimeLow, &data->creationTimeHigh);
		to_filetime(info.st_atim, &data->lastAccessTimeLow, &data->lastAccessTimeHigh);
		to_filetime(info.st_mtim, &data->lastWriteTimeLow, &data->lastWriteTimeHigh);
		size = S_ISDIR(info.st_mode) ? 0 : (uint64_t) info.st_size;
		data->sizeHigh = (uint32_t) (size >> 32);
		data->sizeLow = (uint32_t) size;
		/* Linux has no 8.3 short names, so alternateFileName stays empty. */
		strncpy(data->fileName, entry->d_name, sizeof(data->fileName) - 1);
		return 1;
	}
	errno = ENOENT;
	return 0;
}

static void close_state(FindState *state)
{
	int i;

	for (i = 0; i < state->count; i++)
		free(state->names[i]);
	free(state->names);
	free(state->folder);
	free(state->pattern);
	free(state);
}

/*
 * infoLevel only picks whether short names are filled (there are none here). searchOp 1 limits the
 * listing to folders; flag 1 makes the name match case sensitive (Windows matches ignore case).
 * searchFilter must be NULL, as on Windows.
 */
void *FindFirstFileEx(const char *fileName, int infoLevel, FindData *data, int searchOp, const char *searchFilter, int additionalFlags)
{
	const char *slash;
	FindState *state;
	struct dirent **names;
	int count;
	char *folder;

	(void) infoLevel;
	(void) searchFilter;
	slash = strrchr(fileName, '/');
	if (slash == NULL)
		folder = strdup(".");
	else if (slash == fileName)
		folder = strdup("/");
	else
		folder = strndup(fileName, (size_t) (slash - fileName));
	count = scandir(folder, &names, NULL, compare_names);
	if (count < 0) {
		free(folder);
		return INVALID_HANDLE_VALUE;
	}
	state = malloc(sizeof(FindState));
	state->names = names;
	state->count = count;
	state->next = 0;
	state->folder = folder;
	state->pattern = strdup(slash == NULL ? fileName : slash + 1);
	state->matchFlags = FNM_NOESCAPE | ((additionalFlags & FIND_FIRST_EX_CASE_SENSITIVE) ? 0 : FNM_CASEFOLD);
	state->directoriesOnly = searchOp == FIND_EX_SEARCH_LIMIT_TO_DIRECTORIES;
	if (!read_next(state, data)) {
		close_state(state);
		errno = ENOENT;
		return INVALID_HANDLE_VALUE;
	}
	return state;
}

void *FindFirstFile(const char *fileName, FindData *data)
{
	return FindFirstFileEx(fileName, 0, data, 0, NULL, 0);
}

int FindNextFile(void *handle, FindData *data)
{
	if (handle == NULL || handle == INVALID_HANDLE_VALUE) {
		errno = EBADF;
		return 0;
	}
	return read_next((FindState *) handle, data);
}

int FindClose(void *handle)
{
	if (handle == NULL || handle == INVALID_HANDLE_VALUE) {
		errno = EBADF;
		return 0;
	}
	close_state((FindState *) handle);
	return 1;
}
