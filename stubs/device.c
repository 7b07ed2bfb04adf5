/*
 * Stand-in for device.wtq, the native library of the ECG recorder, which can't be had here.
 * It does the device's work on this machine: the SD card is the folder that the environment
 * variable HECG_SDCARD names (no card while it is unset or the folder is missing). Folders on the
 * card are folders; a waveform file is a .prd file of this stand-in's own layout: the sample rate
 * and the sample count as 32-bit integers, then the samples as 32-bit floats.
 * A firmware .bin file of this stand-in holds its version in its first 16 bytes (ASCII, zero
 * padded), the image after them.
 * Status codes are the numbers of the C# FlashStatus enum. No licence is granted, and no key taken.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <ftw.h>
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>
#include <dirent.h>

enum { Success, FileOpenError, FileNameEmpty, ControlError, Update, Write, Verify, WaitReconnect, Completed };

typedef void (*connected_callback)(void *handle, bool connected);
typedef void (*flash_progress_callback)(int state, int percent);
typedef void (*file_progress_callback)(void *handle, int totalLength, int percent);

typedef struct { char modelName[32]; } model_information;
typedef struct { char hwVersion[16]; char fwVersion[16]; } hw_information;

typedef struct { connected_callback cb; bool connected; } device;

/* The one device; a handle is valid while it points at it. */
static device *dev;
static char fwVersion[16] = "1.0.0";
static char *fwImage;
static long fwImageSize;

static bool valid(void *handle)
{
    return handle != NULL && handle == dev;
}

/* This machine's path of a device path such as "//FOLDER/NAME.prd"; the caller frees it. */
static char *card_path(const char *path)
{
    const char *card = getenv("HECG_SDCARD");
    if (card == NULL || *card == 0 || path == NULL) return NULL;
    while (*path == '/') path++;
    char *full = malloc(strlen(card) + strlen(path) + 2);
    sprintf(full, "%s/%s", card, path);
    return full;
}

void *HECGInit(connected_callback cb)
{
    free(dev);
    dev = calloc(1, sizeof(device));
    dev->cb = cb;
    return dev;
}

/* There is no port to open here: the device is there as soon as it is asked for. */
bool HECGConnect(uint32_t portNumber, uint32_t millisecondsTimeout)
{
    if (dev == NULL) return false;
    dev->connected = true;
    if (dev->cb) dev->cb(dev, true);
    return true;
}

void HECGFree(void *handle)
{
    if (!valid(handle)) return;
    free(dev);
    dev = NULL;
}

bool HECGGetDeviceInformation(void *handle, model_information *info)
{
    memset(info, 0, sizeof(*info));
    if (!valid(handle)) return false;
    strcpy(info->modelName, "ECG RECORDER STAND-IN");
    return true;
}

bool HECGGetHWInformation(void *handle, hw_information *info)
{
    memset(info, 0, sizeof(*info));
    if (!valid(handle)) return false;
    strcpy(info->hwVersion, "1.0");
    strcpy(info->fwVersion, fwVersion);
    return true;
}

const char *HECGGetSerialNumber(void *handle)
{
    return valid(handle) ? "SN00000001" : "";
}

const char *HECGGetDeviceID(void *handle)
{
    return valid(handle) ? "STANDIN-0001" : "";
}

int HECGUpdateFwLoadFile(void *handle, const char *file, hw_information *info)
{
    memset(info, 0, sizeof(*info));
    if (!valid(handle)) return ControlError;
    FILE *f = fopen(file, "rb");
    if (f == NULL) return FileOpenError;
    fseek(f, 0, SEEK_END);
    long size = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *image = size >= 16 ? malloc(size) : NULL;
    if (image == NULL || fread(image, 1, size, f) != (size_t)size) {
        free(image);
        fclose(f);
        return FileOpenError;
    }
    fclose(f);
    free(fwImage);
    fwImage = image;
    fwImageSize = size;
    strcpy(info->hwVersion, "1.0");
    memcpy(info->fwVersion, fwImage, 15);
    return Success;
}

int HECGUpdateFwFlash(void **handle, flash_progress_callback cb)
{
    if (!valid(*handle) || fwImage == NULL) {
        cb(ControlError, ControlError);
        return ControlError;
    }
    for (int state = Update; state <= Verify; state++) {
        for (int percent = 10; percent <= 100; percent += 10) {
            cb(state, percent);
            usleep(20000);
        }
    }
    cb(WaitReconnect, 0);
    /* The device comes back under a new handle. */
    device *reconnected = malloc(sizeof(device));
    *reconnected = *dev;
    free(dev);
    dev = reconnected;
    *handle = dev;
    memset(fwVersion, 0, sizeof(fwVersion));
    memcpy(fwVersion, fwImage, 15);
    free(fwImage);
    fwImage = NULL;
    cb(Completed, 100);
    return Success;
}

bool HECGWriteLicenseKey(void *handle, const uint8_t *data, int size)
{
    return false;
}

bool HECGCheckLicence(void *handle, int feature)
{
    return false;
}

bool HECGSDCardTest(void *handle)
{
    struct stat st;
    char *card = card_path("");
    bool exists = valid(handle) && card != NULL && stat(card, &st) == 0 && S_ISDIR(st.st_mode);
    free(card);
    return exists;
}

void HECGFreeArray(void *array)
{
    free(array);
}

typedef struct { uint8_t *data; int size; int capacity; int lastID; } map;

static void map_add(map *m, uint8_t type, int parentID, int id, const char *name)
{
    int length = 5 + strlen(name) + 1;
    if (m->size + length > m->capacity) {
        m->capacity = (m->size + length) * 2;
        m->data = realloc(m->data, m->capacity);
    }
    uint8_t *record = m->data + m->size;
    record[0] = type;
    record[1] = parentID & 0xFF;
    record[2] = parentID >> 8;
    record[3] = id & 0xFF;
    record[4] = id >> 8;
    strcpy((char *)record + 5, name);
    m->size += length;
}

/* One record for each folder and .prd file, a folder before what it holds. */
static void map_folder(map *m, const char *folder, int parentID)
{
    struct dirent **entries;
    int count = scandir(folder, &entries, NULL, alphasort);
    for (int i = 0; i < count; i++) {
        const char *name = entries[i]->d_name;
        char *path = malloc(strlen(folder) + strlen(name) + 2);
        sprintf(path, "%s/%s", folder, name);
        struct stat st;
        size_t length = strlen(name);
        if (name[0] == '.' || stat(path, &st) != 0) {
        } else if (S_ISDIR(st.st_mode)) {
            int id = ++m->lastID;
            map_add(m, 0, parentID, id, name);
            map_folder(m, path, id);
        } else if (length > 4 && strcmp(name + length - 4, ".prd") == 0) {
            map_add(m, 1, parentID, ++m->lastID, name);
        }
        free(path);
        free(entries[i]);
    }
    if (count >= 0) free(entries);
}

bool HECGInitMap(void *handle, uint8_t **data, int *size)
{
    *data = NULL;
    *size = 0;
    if (!HECGSDCardTest(handle)) return false;
    map m = { malloc(1), 0, 1, 0 };
    char *card = card_path("");
    map_folder(&m, card, 0);
    free(card);
    *data = m.data;
    *size = m.size;
    return true;
}

bool HECGAddFolder(void *handle, const char *path, int length)
{
    if (!valid(handle)) return false;
    char *full = card_path(path);
    bool made = full != NULL && mkdir(full, 0755) == 0;
    free(full);
    return made;
}

int HECGAddFile(void *handle, const char *path, int pathLen, int sampleRate, int length, const float *data)
{
    if (!valid(handle)) return ControlError;
    const char *name = strrchr(path, '/');
    name = name ? name + 1 : path;
    if (*name == 0 || strcmp(name, ".prd") == 0) return FileNameEmpty;
    char *full = card_path(path);
    FILE *f = full ? fopen(full, "wb") : NULL;
    free(full);
    int32_t header[2] = { sampleRate, length };
    bool written = f != NULL && fwrite(header, sizeof(header), 1, f) == 1
        && fwrite(data, sizeof(float), length, f) == (size_t)length;
    if (f != NULL && fclose(f) != 0) written = false;
    if (!written) return errno == ENOSPC ? FileOpenError : ControlError;
    return Success;
}

bool HECGGetFileData(void *handle, const char *name, int nameLen, int *sampleRate, int *length, float **data,
    file_progress_callback cb)
{
    *sampleRate = *length = 0;
    *data = NULL;
    if (!valid(handle)) return false;
    char *full = card_path(name);
    FILE *f = full ? fopen(full, "rb") : NULL;
    free(full);
    int32_t header[2];
    if (f == NULL || fread(header, sizeof(header), 1, f) != 1 || header[1] < 0) {
        if (f) fclose(f);
        return false;
    }
    int count = header[1];
    int total = sizeof(header) + count * sizeof(float);
    float *samples = malloc(count * sizeof(float) + 1);
    /* Sent in ten parts, each reported with the share of the file sent so far. */
    int part = (count + 9) / 10;
    for (int done = 0; done < count; ) {
        int n = count - done < part ? count - done : part;
        if (fread(samples + done, sizeof(float), n, f) != (size_t)n) {
            free(samples);
            fclose(f);
            return false;
        }
        done += n;
        if (cb && done < count) cb(handle, total, (int)((int64_t)done * 100 / count));
    }
    fclose(f);
    if (cb) cb(handle, total, 100);
    *sampleRate = header[0];
    *length = count;
    *data = samples;
    return true;
}

/* Moves or renames an item; fails where it is missing or the target exists. */
static bool move_item(void *handle, const char *oriPath, const char *newPath)
{
    if (!valid(handle)) return false;
    char *ori = card_path(oriPath);
    char *target = card_path(newPath);
    struct stat st;
    bool moved = ori != NULL && target != NULL && stat(target, &st) != 0 && rename(ori, target) == 0;
    free(ori);
    free(target);
    return moved;
}

bool HECGMoveItem(void *handle, int type, const char *oriPath, int oriLen, const char *newPath, int newLen)
{
    return move_item(handle, oriPath, newPath);
}

bool HECGRenameItem(void *handle, int type, const char *oriPath, int oriLen, const char *newPath, int newLen)
{
    return move_item(handle, oriPath, newPath);
}

static int remove_entry(const char *path, const struct stat *st, int flag, struct FTW *ftw)
{
    return remove(path);
}

/* A folder goes with all it holds. */
bool HECGDeleteItem(void *handle, int type, const char *fullPath, int length)
{
    if (!valid(handle)) return false;
    char *full = card_path(fullPath);
    struct stat st;
    bool deleted = full != NULL && stat(full, &st) == 0 && (type == 0) == S_ISDIR(st.st_mode)
        && nftw(full, remove_entry, 16, FTW_DEPTH | FTW_PHYS) == 0;
    free(full);
    return deleted;
}
