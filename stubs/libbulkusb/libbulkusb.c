/*
 * libbulkusb stand-in: a plain stand-in for the detector and its native USB library
 * (libbulkusb.dll), so that the Tordarix library's own code runs to its results on a machine
 * without a detector. It is not the real library and talks to no hardware: it emulates one
 * attached detector (vendor 0x22E3, product 0x0100) whose identity and memories are files in one
 * folder, and it has only the functions the library calls.
 *
 * Build: libbulkusb.targets runs, after a project's Build,
 *     gcc -shared -fPIC -O2 -o <output folder>/libbulkusb.so libbulkusb.c -lpthread
 * and Mono finds libbulkusb.so beside the assembly for DllImport("libbulkusb.dll").
 *
 * Folder: BULKUSB_DEVICE_DIR names it (default /tmp/libbulkusb-device). It is read when callbacks
 * are registered and at each poll; a handle keeps the folder of the device it opened. A folder
 * without a serial file is set up fresh (see fresh()). Its files:
 *     serial        serial number
 *     present       the device is plugged in (remove it to unplug)
 *     testmode      the unit runs its main firmware (test mode); without it, its bootloader
 *     12v           12 V is present
 *     expansions    ids of the attached expansion modules, hex, one a line
 *     ramcode       kind of the ramcode running (flash, gps, poll ...); none without it
 *     flash.bin     internal flash: bootloader below 0x4000, flash1 to 0x40000, flash2 to 0x80000
 *     eeprom.bin, xflash.bin, dspflash.bin, gps.bin (GPS receiver flash), pflash.bin (database)
 * A memory file is created erased (0xFF) when first used; every read returns what was written.
 * Removing the folder removes the device (no detach is reported).
 */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#if defined(__i386__)
#define STDCALL __attribute__((stdcall))
#else
#define STDCALL
#endif

typedef int BOOL; /* the library marshals bool as a 4-byte BOOL */

#define VENDOR_ID 0x22E3
#define PRODUCT_ID 0x0100
#define RAM_LOAD 0x20000400u /* where ramcodes run: the catalogue's AlternateRamcodeLoadAddress */
#define APP_START 0x4000u    /* internal flash below this is the bootloader's */
#define FLASH2 0x40000u
#define PREF_TABLE 0x5000u   /* in internal flash, pointed to by EEPROM 0x18 */
#define ERROR_TABLE 0x5100u  /* pointed to by EEPROM 0x20 */
#define POINTERS 16384       /* pointers of a location block */

/* BulkDeviceInfo */
struct info {
	unsigned short vendor_id, product_id;
	char manufacturer[256], product[256], serial[256], path[256];
};

typedef void(STDCALL *usb_cb)(struct info *info);
typedef void(STDCALL *progress_cb)(void *dev, int op, int progress, int total);

/* UpdateOperation codes */
enum { CONNECTING, INITIALIZING, ERASING, READING, VERIFYING, WRITING, NO_PROGRESS = -1 };

enum { FLASH, EEPROM, XFLASH, DSPFLASH, GPS, PFLASH };
static const struct { const char *file; unsigned size; } mems[] = {
	{ "flash.bin", 0x80000 }, { "eeprom.bin", 0x800 }, { "xflash.bin", 0x80000 },
	{ "dspflash.bin", 0x40000 }, { "gps.bin", 0x40000 }, { "pflash.bin", 0x180000 },
};

/* Parts of database flash. A user block is 16384 8-byte pointers then 16384 16-byte records, a
 * database block 16384 8-byte pointers then 16384 8-byte records. */
enum { USER, USER_BACKUP, DATABASE, DATABASE_2, LOG, FIRMWARE_UPDATE };
static const struct { unsigned off, size; } parts[] = {
	{ 0x000000, 0x60000 }, { 0x060000, 0x60000 }, { 0x0C0000, 0x40000 },
	{ 0x100000, 0x40000 }, { 0x140000, 0x20000 }, { 0x160000, 0x20000 },
};

/* Ramcodes are known by their text "ramcode:<kind>". */
enum { RC_NONE = -1, RC_FLASH, RC_BLUETOOTH, RC_BLUETOOTH_LE, RC_GPS, RC_PASSTHROUGH, RC_POLL, RC_KINDS };
static const char *const kinds[RC_KINDS] = { "flash", "bluetooth", "bluetooth_le", "gps", "passthrough", "poll" };

/* An open device. Handles are never freed, so that one used after close, after an unplug or after
 * a reset into the other mode fails instead of crashing. */
struct dev {
	char dir[256];
	int testmode, closed, acks;
	progress_cb progress;
	unsigned char reply[4096]; /* what the UART peer sends back, read by uart_read */
	int reply_len, reply_pos;
};

struct notify {
	char dir[256];
	unsigned short vid;
	usb_cb attach, detach;
	volatile int run;
	int present, testmode;
	struct info info;
	pthread_t thread;
};

/* ---- Folder ---- */

static char *file_in(char *out, const char *dir, const char *name)
{
	snprintf(out, 512, "%s/%s", dir, name);
	return out;
}

static int has(const char *dir, const char *name)
{
	char p[512];
	return access(file_in(p, dir, name), F_OK) == 0;
}

/* Writes text to the file name, or removes it when text is NULL. */
static void put(const char *dir, const char *name, const char *text)
{
	char p[512];
	FILE *f;

	if (!text)
		remove(file_in(p, dir, name));
	else if ((f = fopen(file_in(p, dir, name), "w"))) {
		fputs(text, f);
		fclose(f);
	}
}

/* The first line of the file name, empty when there is none. */
static char *get(const char *dir, const char *name, char *buf, int size)
{
	char p[512];
	FILE *f = fopen(file_in(p, dir, name), "r");

	buf[0] = 0;
	if (f) {
		if (fgets(buf, size, f))
			buf[strcspn(buf, "\r\n")] = 0;
		fclose(f);
	}
	return buf;
}

enum { READ, WRITE, ERASE };

/* Reads, writes or erases len bytes at off of memory m. */
static BOOL mem_io(const char *dir, int m, unsigned off, void *buf, int len, int how)
{
	char p[512];
	FILE *f;
	int i, ok;

	if (len < 0 || off > mems[m].size || (unsigned)len > mems[m].size - off)
		return 0;
	if (!(f = fopen(file_in(p, dir, mems[m].file), "r+b"))) {
		if (!(f = fopen(p, "w+b")))
			return 0;
		for (i = 0; i < (int)mems[m].size; i++)
			fputc(0xFF, f);
	}
	fseek(f, off, SEEK_SET);
	for (i = 0; how == ERASE && i < len; i++)
		fputc(0xFF, f);
	ok = how == ERASE || (how == WRITE ? fwrite(buf, 1, len, f) : fread(buf, 1, len, f)) == (size_t)len;
	return fclose(f) == 0 && ok;
}

/* A fresh device: plugged in, in its bootloader, 12 V and one expansion display attached, a
 * version for each module, EEPROM layout 2 with four preferences and three stored errors. */
static void fresh(const char *dir)
{
	static const unsigned boot[4] = { 1, 4, 0, 0 }, app[4] = { 2, 1, 3, 37 };
	static const unsigned audio[4] = { 1, 0, 0, 5 }, dsp[4] = { 1, 2, 0, 0 };
	/* id, EEPROM address, function id, default, mask (maximum, minimum, step), option type */
	static const unsigned prefs[4][6] = {
		{ 0x13, 0x14000040, 1, 5, 0x0A000100, 1 }, { 0x14, 0x14000044, 2, 3, 0x05010100, 1 },
		{ 0x01, 0x14000048, 3, 0, 0x00000001, 0 }, { 0x80, 0x1400004C, 4, 0, 0x00000001, 2 },
	};
	static const unsigned errors[3][2] = { { 0x101, 0 }, { 0x102, 0 }, { 0x205, 0 } }; /* code, reserved */
	static const unsigned eeprom[0xCC / 4] = {
		[0] = 0x00020001,           /* layout 2.1 */
		[1] = 3, [2] = 2,           /* master version */
		[5] = 4, [6] = PREF_TABLE,  /* preference count and table */
		[7] = 3, [8] = ERROR_TABLE, /* error count and table */
		[0x40 / 4] = 5, 3, 0, 0,    /* preference values */
		[0xC0 / 4] = 2, 0, 7,       /* error counters */
	};

	mkdir(dir, 0777);
	put(dir, "present", "");
	put(dir, "12v", "");
	put(dir, "expansions", "10000040\n");
	mem_io(dir, FLASH, 0x200, (void *)boot, sizeof boot, WRITE);
	mem_io(dir, FLASH, 0x4020, (void *)app, sizeof app, WRITE);
	mem_io(dir, FLASH, PREF_TABLE, (void *)prefs, sizeof prefs, WRITE);
	mem_io(dir, FLASH, ERROR_TABLE, (void *)errors, sizeof errors, WRITE);
	mem_io(dir, EEPROM, 0, (void *)eeprom, sizeof eeprom, WRITE);
	mem_io(dir, XFLASH, 0, (void *)audio, sizeof audio, WRITE);
	mem_io(dir, DSPFLASH, 0, (void *)dsp, sizeof dsp, WRITE);
	put(dir, "serial", "TDX0001234");
}

static char *device_dir(char *dir)
{
	const char *env = getenv("BULKUSB_DEVICE_DIR");

	snprintf(dir, 256, "%s", env && *env ? env : "/tmp/libbulkusb-device");
	if (!has(dir, "serial"))
		fresh(dir);
	return dir;
}

/* Describes the device of the folder; false while it is unplugged. */
static BOOL probe(const char *dir, struct info *info)
{
	memset(info, 0, sizeof *info);
	if (!has(dir, "present"))
		return 0;
	info->vendor_id = VENDOR_ID;
	info->product_id = PRODUCT_ID;
	strcpy(info->manufacturer, "Tordarix");
	strcpy(info->product, "Tordarix T1");
	get(dir, "serial", info->serial, sizeof info->serial);
	snprintf(info->path, sizeof info->path, "usb:%s", dir);
	return 1;
}

/* ---- Device ---- */

/* The device is there and still in the mode it was opened in. */
static int ok(struct dev *d)
{
	return d && !d->closed && has(d->dir, "present") && has(d->dir, "testmode") == d->testmode;
}

static int boot_ok(struct dev *d) { return ok(d) && !d->testmode; }
static int test_ok(struct dev *d) { return ok(d) && d->testmode; }

/* A bootloader transfer on memory m, reported to the progress callback as op. */
static BOOL xfer(struct dev *d, int m, unsigned off, void *buf, int len, int how, int op)
{
	BOOL done;

	if (!boot_ok(d))
		return 0;
	if (d->progress && op != NO_PROGRESS)
		d->progress(d, op, 0, len);
	done = mem_io(d->dir, m, off, buf, len, how);
	if (d->progress && op != NO_PROGRESS)
		d->progress(d, op, done ? len : 0, len);
	return done;
}

static BOOL erase_all(struct dev *d, int m) { return xfer(d, m, 0, NULL, mems[m].size, ERASE, ERASING); }

/* A firmware load: memory m erased, then data written at off. */
static BOOL load(struct dev *d, int m, unsigned off, const void *data, int len)
{
	return erase_all(d, m) && xfer(d, m, off, (void *)data, len, WRITE, WRITING);
}

/* Writes len bytes at off of memory m to the file name. */
static BOOL backup(struct dev *d, int m, unsigned off, unsigned len, const char *name)
{
	unsigned char *buf = malloc(len);
	FILE *f = NULL;
	BOOL done = buf && xfer(d, m, off, buf, len, READ, READING) && (f = fopen(name, "wb"))
	    && fwrite(buf, 1, len, f) == len;

	if (f && fclose(f))
		done = 0;
	free(buf);
	return done;
}

/* Fires detach and attach as the device is unplugged, plugged in or reset into the other mode. */
static void *watch(void *arg)
{
	struct notify *n = arg;
	struct info now;
	int present, testmode;

	while (n->run) {
		usleep(20000);
		present = n->vid == VENDOR_ID && probe(n->dir, &now);
		testmode = has(n->dir, "testmode");
		if (access(n->dir, F_OK))
			break;
		if (n->present && (!present || testmode != n->testmode))
			n->detach(&n->info);
		if (present && (!n->present || testmode != n->testmode))
			n->attach(&now);
		n->present = present;
		n->testmode = testmode;
		n->info = now;
	}
	return NULL;
}

BOOL bulk_device_init(void) { return 1; }
BOOL bulk_device_deinit(void) { return 1; }

void *bulk_device_register_callbacks(unsigned short vid, usb_cb attach, usb_cb detach)
{
	struct notify *n = calloc(1, sizeof *n);

	if (!n)
		return NULL;
	n->vid = vid;
	n->attach = attach;
	n->detach = detach;
	n->run = 1;
	n->present = vid == VENDOR_ID && probe(device_dir(n->dir), &n->info);
	n->testmode = has(n->dir, "testmode");
	if (pthread_create(&n->thread, NULL, watch, n) == 0)
		return n;
	free(n);
	return NULL;
}

BOOL bulk_device_deregister_callbacks(struct notify *n)
{
	n->run = 0;
	pthread_join(n->thread, NULL);
	free(n);
	return 1;
}

BOOL bulk_device_poll(void *notify, unsigned short vid, struct info *info, int index)
{
	char dir[256];
	return index == 0 && vid == VENDOR_ID && probe(device_dir(dir), info);
}

/* Opens the device the info names: its path is "usb:" and its folder. */
struct dev *bulk_device_open(struct info *info)
{
	struct info now;
	struct dev *d;

	if (strncmp(info->path, "usb:", 4) || !(d = calloc(1, sizeof *d)))
		return NULL;
	snprintf(d->dir, sizeof d->dir, "%s", info->path + 4);
	d->testmode = has(d->dir, "testmode");
	if (probe(d->dir, &now))
		return d;
	free(d);
	return NULL;
}

BOOL bulk_device_close(struct dev *d)
{
	if (!d || d->closed)
		return 0;
	return d->closed = 1;
}

BOOL bulk_device_is_testmode(struct dev *d) { return test_ok(d); }
void bulk_device_set_progress_callback(struct dev *d, progress_cb cbk) { d->progress = cbk; }

/* A command on the bulk pipe; the unit acknowledges each one. */
BOOL bulk_device_write(struct dev *d, const unsigned char *data, int length) { return ok(d) && ++d->acks; }

BOOL bulk_device_get_ack(struct dev *d, int timeout)
{
	if (ok(d) && d->acks > 0)
		return d->acks--;
	usleep(timeout * 1000);
	return 0;
}

/* ---- Boot ---- */

/* The ramcode running, from the folder. */
static int running(struct dev *d)
{
	char kind[32];
	int k;

	get(d->dir, "ramcode", kind, sizeof kind);
	for (k = 0; k < RC_KINDS; k++)
		if (!strcmp(kind, kinds[k]))
			return k;
	return RC_NONE;
}

/* version_info (major, minor, revision, build) of a module, from where its firmware keeps it. */
BOOL boot_get_version(struct dev *d, unsigned char module, unsigned *v)
{
	static const struct { unsigned char module; int mem; unsigned off, words; } at[] = {
		{ 0x00, FLASH, 0x200, 4 }, { 0x01, FLASH, 0x4020, 4 }, { 0x02, XFLASH, 0, 4 },
		{ 0x06, EEPROM, 0x04, 2 }, { 0x0B, XFLASH, 0, 4 }, { 0x0C, EEPROM, 0, 1 },
		{ 0x1D, DSPFLASH, 0, 4 },
	};
	unsigned i;

	memset(v, 0, 4 * sizeof *v);
	for (i = 0; i < sizeof at / sizeof at[0]; i++)
		if (at[i].module == module) {
			if (!xfer(d, at[i].mem, at[i].off, v, at[i].words * 4, READ, NO_PROGRESS))
				return 0;
			if (module == 0x0C) { /* EEPROM: the layout version in dword 0 */
				v[1] = v[0] & 0xFFFF;
				v[0] >>= 16;
			}
			return 1;
		}
	return 0;
}

BOOL boot_read(struct dev *d, unsigned address, void *buf, int length)
{
	return xfer(d, FLASH, address, buf, length, READ, NO_PROGRESS);
}

/* Runs the ramcode whose text names a kind; any other data is refused. */
BOOL boot_load_ramcode(struct dev *d, unsigned address, const char *code, int length)
{
	int k;

	for (k = 0; boot_ok(d) && address == RAM_LOAD && k < RC_KINDS; k++)
		if (length == 8 + (int)strlen(kinds[k]) && !memcmp(code, "ramcode:", 8)
		    && !memcmp(code + 8, kinds[k], length - 8)) {
			put(d->dir, "ramcode", kinds[k]);
			return 1;
		}
	return 0;
}

/* Leaves the running ramcode; with none running, the unit resets into its main firmware. */
BOOL boot_exit_ramcode(struct dev *d)
{
	if (!boot_ok(d))
		return 0;
	if (running(d) != RC_NONE)
		put(d->dir, "ramcode", NULL);
	else
		put(d->dir, "testmode", "");
	return 1;
}

/* The unit resets into its bootloader. */
BOOL testmode_enter_bootloader(struct dev *d)
{
	if (!test_ok(d))
		return 0;
	put(d->dir, "testmode", NULL);
	return 1;
}

/* ---- Internal flash ---- */

struct flash_info {
	unsigned flash1_start, flash1_end, flash1_page, flash2_start, flash2_end, flash2_page;
	unsigned flash1_sectors, flash1_sector_sizes[128], flash2_sectors, flash2_sector_sizes[128];
};

struct flash_data_header {
	unsigned header, flash1_start, flash1_length, flash2_start, flash2_length;
};

/* len bytes at address lie in the application's part of internal flash. */
static int in_app(unsigned address, unsigned len)
{
	return address >= APP_START && address <= mems[FLASH].size && len <= mems[FLASH].size - address;
}

BOOL flash_get_info(struct dev *d, struct flash_info *fi)
{
	int i;

	if (!boot_ok(d))
		return 0;
	memset(fi, 0, sizeof *fi);
	fi->flash1_start = APP_START;
	fi->flash1_end = fi->flash2_start = FLASH2;
	fi->flash2_end = mems[FLASH].size;
	fi->flash1_page = 256;
	fi->flash2_page = 512;
	fi->flash1_sectors = 15;
	fi->flash2_sectors = 4;
	for (i = 0; i < 15; i++)
		fi->flash1_sector_sizes[i] = 0x4000;
	for (i = 0; i < 4; i++)
		fi->flash2_sector_sizes[i] = 0x10000;
	return 1;
}

BOOL flash_read(struct dev *d, unsigned address, void *buf, int length, BOOL update)
{
	return xfer(d, FLASH, address, buf, length, READ, update ? READING : NO_PROGRESS);
}

BOOL flash_write(struct dev *d, unsigned address, const void *data, int length, BOOL update)
{
	return in_app(address, length)
	    && xfer(d, FLASH, address, (void *)data, length, WRITE, update ? WRITING : NO_PROGRESS);
}

BOOL flash_backup(struct dev *d, const char *filename)
{
	return backup(d, FLASH, APP_START, mems[FLASH].size - APP_START, filename);
}

BOOL flash_erase(struct dev *d)
{
	return xfer(d, FLASH, APP_START, NULL, mems[FLASH].size - APP_START, ERASE, ERASING);
}

/* data is flash1's part then flash2's, as the header gives them. */
BOOL flash_load(struct dev *d, struct flash_data_header *h, const unsigned char *data, int length, BOOL erase_all)
{
	if (h->header != 0xCAFEDEDE || h->flash1_length + h->flash2_length != (unsigned)length
	    || !in_app(h->flash1_start, h->flash1_length)
	    || (h->flash2_length && !in_app(h->flash2_start, h->flash2_length)) || (erase_all && !flash_erase(d)))
		return 0;
	return xfer(d, FLASH, h->flash1_start, (void *)data, h->flash1_length, WRITE, WRITING)
	    && xfer(d, FLASH, h->flash2_start, (void *)(data + h->flash1_length), h->flash2_length, WRITE, WRITING);
}

BOOL flash_set_serial_number(struct dev *d, const char *str)
{
	if (!boot_ok(d))
		return 0;
	put(d->dir, "serial", str);
	return 1;
}

/* ---- External and DSP flash ---- */

BOOL xflash_backup(struct dev *d, const char *filename)
{
	return backup(d, XFLASH, 0, mems[XFLASH].size, filename);
}

BOOL xflash_erase_all(struct dev *d) { return erase_all(d, XFLASH); }

BOOL xflash_load(struct dev *d, unsigned offset, const void *data, int length, int erase_delay, int write_delay)
{
	return load(d, XFLASH, offset, data, length);
}

BOOL xflash_read(struct dev *d, unsigned offset, void *buf, int length, BOOL update)
{
	return xfer(d, XFLASH, offset, buf, length, READ, update ? READING : NO_PROGRESS);
}

BOOL xflash_write(struct dev *d, unsigned offset, const void *data, int length, BOOL update, int write_delay)
{
	return xfer(d, XFLASH, offset, (void *)data, length, WRITE, update ? WRITING : NO_PROGRESS);
}

BOOL dspflash_backup(struct dev *d, const char *filename)
{
	return backup(d, DSPFLASH, 0, mems[DSPFLASH].size, filename);
}

BOOL dspflash_erase_all(struct dev *d) { return erase_all(d, DSPFLASH); }

BOOL dspflash_load(struct dev *d, unsigned offset, const void *data, int length)
{
	return load(d, DSPFLASH, offset, data, length);
}

BOOL dspflash_read(struct dev *d, unsigned offset, void *buf, int length, BOOL update)
{
	return xfer(d, DSPFLASH, offset, buf, length, READ, update ? READING : NO_PROGRESS);
}

BOOL dspflash_write(struct dev *d, unsigned offset, const void *data, int length, BOOL update)
{
	return xfer(d, DSPFLASH, offset, (void *)data, length, WRITE, update ? WRITING : NO_PROGRESS);
}

/* ---- EEPROM ---- */

BOOL eeprom_backup(struct dev *d, const char *filename)
{
	return backup(d, EEPROM, 0, mems[EEPROM].size, filename);
}

BOOL eeprom_enable(struct dev *d, BOOL enable) { return boot_ok(d); }
BOOL eeprom_erase(struct dev *d) { return erase_all(d, EEPROM); }

BOOL eeprom_read(struct dev *d, unsigned offset, void *buf, int count)
{
	return xfer(d, EEPROM, offset, buf, count, READ, NO_PROGRESS);
}

BOOL eeprom_write(struct dev *d, unsigned offset, const void *data, int count)
{
	return xfer(d, EEPROM, offset, (void *)data, count, WRITE, NO_PROGRESS);
}

BOOL eeprom_read_dword(struct dev *d, unsigned offset, unsigned *data)
{
	return eeprom_read(d, offset, data, 4);
}

BOOL eeprom_write_dword(struct dev *d, unsigned offset, unsigned data)
{
	return eeprom_write(d, offset, &data, 4);
}

/* The master version is kept at 0x04 (major) and 0x08 (minor). */
BOOL eeprom_set_master_version(struct dev *d, unsigned major, unsigned minor)
{
	unsigned v[2] = { major, minor };
	return eeprom_write(d, 0x04, v, sizeof v);
}

/* ---- GPS flash ---- */

struct gps_flash_desc {
	char device_name[256], manufacturer_name[256];
	unsigned short device_code, device_code_ext1, device_code_ext2, manufacturer_code;
	unsigned capacity;
	int sector_group_count;
	struct { unsigned no_sectors, sector_size; } sector_groups[16];
	unsigned fclass;
	unsigned short extra_data;
};

BOOL gps_open(struct dev *d, unsigned baudrate, struct gps_flash_desc *desc)
{
	if (!boot_ok(d))
		return 0;
	memset(desc, 0, sizeof *desc);
	strcpy(desc->device_name, "GPS serial flash");
	strcpy(desc->manufacturer_name, "Tordarix");
	desc->capacity = mems[GPS].size;
	desc->sector_group_count = 1;
	desc->sector_groups[0].no_sectors = 4;
	desc->sector_groups[0].sector_size = 0x10000;
	return 1;
}

BOOL gps_close(struct dev *d) { return boot_ok(d); }
BOOL gps_backup(struct dev *d, const char *filename) { return backup(d, GPS, 0, mems[GPS].size, filename); }

BOOL gps_erase(struct dev *d, struct gps_flash_desc *desc, unsigned offset, int length)
{
	return xfer(d, GPS, offset, NULL, length, ERASE, ERASING);
}

BOOL gps_load(struct dev *d, struct gps_flash_desc *desc, unsigned offset, const void *data, int length)
{
	return load(d, GPS, offset, data, length);
}

BOOL gps_read(struct dev *d, unsigned offset, void *buf, int length)
{
	return xfer(d, GPS, offset, buf, length, READ, READING);
}

BOOL gps_write(struct dev *d, unsigned offset, const void *data, int length)
{
	return xfer(d, GPS, offset, (void *)data, length, WRITE, WRITING);
}

BOOL gps_mtk3333_load(struct dev *d, const void *rom, int size) { return load(d, GPS, 0, rom, size); }

/* ---- Database flash ---- */

static BOOL part_backup(struct dev *d, int p, const char *filename)
{
	return backup(d, PFLASH, parts[p].off, parts[p].size, filename);
}

static BOOL part_erase(struct dev *d, int p)
{
	return xfer(d, PFLASH, parts[p].off, NULL, parts[p].size, ERASE, ERASING);
}

static BOOL part_load(struct dev *d, int p, const void *data, int length, BOOL erase)
{
	return length <= (int)parts[p].size && (!erase || part_erase(d, p))
	    && xfer(d, PFLASH, parts[p].off, (void *)data, length, WRITE, WRITING);
}

/* The pointers of a block that are neither all 0x00 nor all 0xFF. */
static BOOL part_count(struct dev *d, int p, int *count)
{
	unsigned char *table = malloc(POINTERS * 8);
	BOOL done = table && xfer(d, PFLASH, parts[p].off, table, POINTERS * 8, READ, NO_PROGRESS);
	int i, j, zeros, ones;

	for (*count = i = 0; done && i < POINTERS; i++) {
		for (zeros = ones = j = 0; j < 8; j++) {
			zeros += table[i * 8 + j] == 0x00;
			ones += table[i * 8 + j] == 0xFF;
		}
		*count += zeros < 8 && ones < 8;
	}
	free(table);
	return done;
}

static BOOL part_verify(struct dev *d, int p, const void *data, int length)
{
	unsigned char *buf = malloc(length > 0 ? length : 1);
	BOOL same = buf && length <= (int)parts[p].size && xfer(d, PFLASH, parts[p].off, buf, length, READ, VERIFYING)
	    && !memcmp(buf, data, length);

	free(buf);
	return same;
}

BOOL pflash_backup(struct dev *d, const char *filename)
{
	return backup(d, PFLASH, 0, mems[PFLASH].size, filename);
}

BOOL pflash_backup_user(struct dev *d, const char *filename) { return part_backup(d, USER, filename); }

BOOL pflash_backup_database(struct dev *d, const char *filename)
{
	return part_backup(d, DATABASE, filename);
}

BOOL pflash_backup_database_2(struct dev *d, const char *filename)
{
	return part_backup(d, DATABASE_2, filename);
}

BOOL pflash_backup_log(struct dev *d, const char *filename) { return part_backup(d, LOG, filename); }

BOOL pflash_backup_firmware_update(struct dev *d, const char *filename)
{
	return part_backup(d, FIRMWARE_UPDATE, filename);
}

BOOL pflash_erase_all(struct dev *d) { return erase_all(d, PFLASH); }

BOOL pflash_erase_user(struct dev *d, BOOL erase_backup)
{
	return part_erase(d, USER) && (!erase_backup || part_erase(d, USER_BACKUP));
}

BOOL pflash_erase_database(struct dev *d) { return part_erase(d, DATABASE); }
BOOL pflash_erase_database_2(struct dev *d) { return part_erase(d, DATABASE_2); }
BOOL pflash_erase_log(struct dev *d) { return part_erase(d, LOG); }
BOOL pflash_erase_firmware_update(struct dev *d) { return part_erase(d, FIRMWARE_UPDATE); }

BOOL pflash_count_user(struct dev *d, int *count) { return part_count(d, USER, count); }
BOOL pflash_count_database(struct dev *d, int *count) { return part_count(d, DATABASE, count); }
BOOL pflash_count_database_2(struct dev *d, int *count) { return part_count(d, DATABASE_2, count); }

BOOL pflash_load_user(struct dev *d, const void *data, int length, BOOL write_backup)
{
	return part_load(d, USER, data, length, 1) && (!write_backup || part_load(d, USER_BACKUP, data, length, 1));
}

BOOL pflash_load_database(struct dev *d, const void *data, int length, BOOL needs_erase)
{
	return part_load(d, DATABASE, data, length, needs_erase);
}

BOOL pflash_load_database_2(struct dev *d, const void *data, int length, BOOL needs_erase)
{
	return part_load(d, DATABASE_2, data, length, needs_erase);
}

BOOL pflash_load_firmware_update(struct dev *d, const void *data, int length, BOOL needs_erase)
{
	return part_load(d, FIRMWARE_UPDATE, data, length, needs_erase);
}

BOOL pflash_verify_database(struct dev *d, const void *data, int length)
{
	return part_verify(d, DATABASE, data, length);
}

BOOL pflash_verify_database_2(struct dev *d, const void *data, int length)
{
	return part_verify(d, DATABASE_2, data, length);
}

BOOL pflash_read(struct dev *d, unsigned offset, void *buf, int length, BOOL update)
{
	return xfer(d, PFLASH, offset, buf, length, READ, update ? READING : NO_PROGRESS);
}

BOOL pflash_write(struct dev *d, unsigned offset, const void *data, int length, BOOL update)
{
	return xfer(d, PFLASH, offset, (void *)data, length, WRITE, update ? WRITING : NO_PROGRESS);
}

/* ---- UART ---- */

/* Queues bytes for uart_read. */
static void send(struct dev *d, const void *bytes, int length)
{
	if (d->reply_pos == d->reply_len)
		d->reply_len = d->reply_pos = 0;
	if (length <= (int)sizeof d->reply - d->reply_len) {
		memcpy(d->reply + d->reply_len, bytes, length);
		d->reply_len += length;
	}
}

/* The expansion poll ramcode answers 01 with 0x5A5A5A5A when 12 V is present, then the ids of
 * the expansion modules that 12 V powers (little-endian u32s, at most 64 bytes). */
static void poll_packet(struct dev *d, const unsigned char *data, int length)
{
	unsigned value = 0x5A5A5A5A;
	int n = 1;
	char p[512];
	FILE *f;

	if (length != 1 || data[0] != 0x01 || !has(d->dir, "12v"))
		return;
	send(d, &value, 4);
	if ((f = fopen(file_in(p, d->dir, "expansions"), "r"))) {
		while (n++ < 16 && fscanf(f, "%x", &value) == 1)
			send(d, &value, 4);
		fclose(f);
	}
}

/* One write carries one packet, for the peer that the running ramcode connects. */
BOOL uart_write(struct dev *d, const unsigned char *data, int offset, int length)
{
	if (!boot_ok(d))
		return 0;
	switch (running(d)) {
	case RC_POLL:
		poll_packet(d, data + offset, length);
		break;
	}
	return 1;
}

/* The bytes the peer sent, up to length; 0 once timeout ms passed without any. */
int uart_read(struct dev *d, unsigned char *buf, int offset, int length, int timeout)
{
	int n;

	if (!boot_ok(d))
		return -1;
	if (d->reply_pos == d->reply_len) {
		usleep(timeout * 1000);
		return 0;
	}
	n = d->reply_len - d->reply_pos < length ? d->reply_len - d->reply_pos : length;
	memcpy(buf + offset, d->reply + d->reply_pos, n);
	d->reply_pos += n;
	return n;
}

BOOL uart_set_baudrate(struct dev *d, unsigned baudrate) { return boot_ok(d); }
