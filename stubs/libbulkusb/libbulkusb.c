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
 *     expansion.bin the attached expansion display's flash, laid out as internal flash (its version
 *                   pointer at 0x4020); the internal-flash calls act on it while the passthrough
 *                   ramcode runs
 *     eeprom.bin, xflash.bin, dspflash.bin, gps.bin (GPS receiver flash, its version text at
 *                   0x3FF00), pflash.bin (database)
 * The modules on the UART, answered by the ramcode running (see uart_write):
 *     pskeys        Bluetooth PS keys, one a line as in a PSR file: "&0001 = 0012 3456 0078 0056"
 *     pskeys.factory  the keys as the last factory set left them
 *     bluetooth.bin the Bluetooth module's firmware, as the last DFU download gave it
 *     ble.bin       BLE module flash (128 KiB): build at 0x80, hardware revision at 0x84, config
 *                   table version at 0x88 and 0x8C, config keys from 0xC000
 * Test mode (the unit in its main firmware; each call fails in the bootloader):
 *     audio         the last sound: "tone <n>" or "voice <n>"
 *     display.bin   the display's pixels, 128 x 64, 16 bits each; brightness: its brightness
 *     led, main_testmode   the smartcord LED is on, main test mode is on
 *     location      the position set by the host, overriding GPS: "<lat> <lon> <heading> <speed>"
 *     regions.bin   tracked signal regions, 28 bytes each (at most 10)
 *     markers.bin   record cache, 52 bytes each (at most 16)
 *     trace_ids     trace ids enabled, hex, one a line; trace.bin  V1 trace packets not yet read
 *     spi_<part>.bin  the last bytes written to an SPI part (adf4159, lmx2430_1, lmx2430_2,
 *                   dac084s085, data, sweep); spi_adc.bin  the samples an ADC read returns
 * Preferences in test mode are the EEPROM values of the bootloader's preference table.
 * A memory file is created erased (0xFF) when first used; every read returns what was written.
 * Removing the folder removes the device (no detach is reported).
 */
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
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
#define GPS_VERSION 0x3FF00u /* in GPS flash: the receiver firmware's version text */
#define DISPLAY_W 128
#define DISPLAY_H 64
#define PS_MAX 64            /* words a Bluetooth PS key holds at most */

/* BulkDeviceInfo */
struct info {
	unsigned short vendor_id, product_id;
	char manufacturer[256], product[256], serial[256], path[256];
};

typedef void(STDCALL *usb_cb)(struct info *info);
typedef void(STDCALL *progress_cb)(void *dev, int op, int progress, int total);

/* UpdateOperation codes */
enum { CONNECTING, INITIALIZING, ERASING, READING, VERIFYING, WRITING, NO_PROGRESS = -1 };

enum { FLASH, EEPROM, XFLASH, DSPFLASH, GPS, PFLASH, BLE, DISPLAY, EXPANSION };
static const struct { const char *file; unsigned size; } mems[] = {
	{ "flash.bin", 0x80000 }, { "eeprom.bin", 0x800 }, { "xflash.bin", 0x80000 },
	{ "dspflash.bin", 0x40000 }, { "gps.bin", 0x40000 }, { "pflash.bin", 0x180000 },
	{ "ble.bin", 0x20000 }, { "display.bin", DISPLAY_W * DISPLAY_H * 2 }, { "expansion.bin", 0x80000 },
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
	unsigned char reply[8192]; /* what the UART peer sends back, packet after packet */
	int reply_len, sizes[64], packets; /* one uart_read returns at most one packet */
	int bt_seq, bt_ack, bt_state;      /* Bluetooth: next sequence out and in, DFU state */
	unsigned ble_addr, ble_left;       /* BLE bootloader: where a download goes, bytes to come */
	int ble_status;                    /* and the status of its last command */
};

static pthread_mutex_t uart = PTHREAD_MUTEX_INITIALIZER;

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

/* Reads up to max bytes of the file name into buf; their count (0 without the file). */
static int slurp(const char *dir, const char *name, void *buf, int max)
{
	char p[512];
	FILE *f = fopen(file_in(p, dir, name), "rb");
	int n = f ? (int)fread(buf, 1, max, f) : 0;

	if (f)
		fclose(f);
	return n;
}

/* Writes (mode "wb") or appends ("ab") len bytes to the file name. */
static BOOL spill(const char *dir, const char *name, const void *buf, int len, const char *mode)
{
	char p[512];
	FILE *f = fopen(file_in(p, dir, name), mode);
	BOOL done = f && fwrite(buf, 1, len, f) == (size_t)len;

	return f && fclose(f) == 0 && done;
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
 * version for each module (the GPS receiver's, the BLE module's and the display's too), EEPROM
 * layout 2 with four preferences and three stored errors, the Bluetooth module's PS keys. */
static void fresh(const char *dir)
{
	static const unsigned boot[4] = { 1, 4, 0, 0 }, app[4] = { 2, 1, 3, 37 };
	static const unsigned audio[4] = { 1, 0, 0, 5 }, dsp[4] = { 1, 2, 0, 0 };
	static const unsigned ble[4] = { 12, 3, 1, 2 }; /* build, hardware revision, config table 1.2 */
	static const unsigned expansion[3] = { 0x4100, 1, 3 }; /* version pointer, then version 1.3 */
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
	mem_io(dir, EXPANSION, 0x4020, (void *)expansion, 4, WRITE);
	mem_io(dir, EXPANSION, 0x4100, (void *)(expansion + 1), 8, WRITE);
	mem_io(dir, EEPROM, 0, (void *)eeprom, sizeof eeprom, WRITE);
	mem_io(dir, XFLASH, 0, (void *)audio, sizeof audio, WRITE);
	mem_io(dir, DSPFLASH, 0, (void *)dsp, sizeof dsp, WRITE);
	mem_io(dir, GPS, GPS_VERSION, "TDX_V26-2.5-STD", 16, WRITE);
	mem_io(dir, BLE, 0x80, (void *)ble, sizeof ble, WRITE);
	put(dir, "pskeys", "&0001 = 0012 3456 0078 0056\n"              /* address 0056:78:123456 */
	    "&028b = 0003 0001\n"                                          /* version 3.1 */
	    "&028c = 0054 0044 0058 0030 0031 0032 0033 0034 0000\n"        /* serial TDX01234 */
	    "&0108 = 6f54 6472 7261 7869 5420 0031\n");                     /* name Tordarix T1 */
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

/* The memory the internal-flash calls reach: the expansion display's through the passthrough. */
static int flash_of(struct dev *d) { return running(d) == RC_PASSTHROUGH ? EXPANSION : FLASH; }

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
			if (!xfer(d, at[i].mem == FLASH ? flash_of(d) : at[i].mem, at[i].off, v, at[i].words * 4, READ, NO_PROGRESS))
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
	return xfer(d, flash_of(d), address, buf, length, READ, NO_PROGRESS);
}

/* Runs the ramcode whose text names a kind; any other data is refused. */
BOOL boot_load_ramcode(struct dev *d, unsigned address, const char *code, int length)
{
	int k;

	for (k = 0; boot_ok(d) && address == RAM_LOAD && k < RC_KINDS; k++)
		if (length == 8 + (int)strlen(kinds[k]) && !memcmp(code, "ramcode:", 8)
		    && !memcmp(code + 8, kinds[k], length - 8)) {
			put(d->dir, "ramcode", kinds[k]);
			pthread_mutex_lock(&uart);
			d->reply_len = d->packets = 0; /* the UART now leads to this ramcode's peer */
			pthread_mutex_unlock(&uart);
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
	return xfer(d, flash_of(d), address, buf, length, READ, update ? READING : NO_PROGRESS);
}

BOOL flash_write(struct dev *d, unsigned address, const void *data, int length, BOOL update)
{
	return in_app(address, length)
	    && xfer(d, flash_of(d), address, (void *)data, length, WRITE, update ? WRITING : NO_PROGRESS);
}

BOOL flash_backup(struct dev *d, const char *filename)
{
	return backup(d, flash_of(d), APP_START, mems[FLASH].size - APP_START, filename);
}

BOOL flash_erase(struct dev *d)
{
	return xfer(d, flash_of(d), APP_START, NULL, mems[FLASH].size - APP_START, ERASE, ERASING);
}

/* data is flash1's part then flash2's, as the header gives them. */
BOOL flash_load(struct dev *d, struct flash_data_header *h, const unsigned char *data, int length, BOOL erase_all)
{
	if (h->header != 0xCAFEDEDE || h->flash1_length + h->flash2_length != (unsigned)length
	    || !in_app(h->flash1_start, h->flash1_length)
	    || (h->flash2_length && !in_app(h->flash2_start, h->flash2_length)) || (erase_all && !flash_erase(d)))
		return 0;
	return xfer(d, flash_of(d), h->flash1_start, (void *)data, h->flash1_length, WRITE, WRITING)
	    && xfer(d, flash_of(d), h->flash2_start, (void *)(data + h->flash1_length), h->flash2_length, WRITE, WRITING);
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

/* Queues one packet for uart_read. */
static void send(struct dev *d, const void *bytes, int length)
{
	if (d->packets < 64 && length <= (int)sizeof d->reply - d->reply_len) {
		memcpy(d->reply + d->reply_len, bytes, length);
		d->reply_len += length;
		d->sizes[d->packets++] = length;
	}
}

static unsigned u16(const unsigned char *p) { return p[0] | p[1] << 8; }
static unsigned be32(const unsigned char *p) { return (unsigned)p[0] << 24 | p[1] << 16 | p[2] << 8 | p[3]; }

static void put16(unsigned char *p, unsigned v)
{
	p[0] = v;
	p[1] = v >> 8;
}

/* The expansion poll ramcode answers 01 with 0x5A5A5A5A when 12 V is present, then the ids of
 * the expansion modules that 12 V powers (little-endian u32s, at most 64 bytes). */
static void poll_packet(struct dev *d, const unsigned char *data, int length)
{
	unsigned values[16] = { 0x5A5A5A5A };
	int n = 1;
	char p[512];
	FILE *f;

	if (length != 1 || data[0] != 0x01 || !has(d->dir, "12v"))
		return;
	if ((f = fopen(file_in(p, d->dir, "expansions"), "r"))) {
		while (n < 16 && fscanf(f, "%x", &values[n]) == 1)
			n++;
		fclose(f);
	}
	send(d, values, n * 4);
}

/* The GPS receiver answers $PESCVER with the version text its firmware keeps in GPS flash; an
 * erased receiver answers nothing. */
static void gps_sentence(struct dev *d, const unsigned char *data, int length)
{
	char version[64], text[128];
	int sum = 0, n, i;

	if (length < 9 || memcmp(data, "$PESCVER,", 9) || !mem_io(d->dir, GPS, GPS_VERSION, version, sizeof version, READ)
	    || (unsigned char)version[0] == 0xFF)
		return;
	version[sizeof version - 1] = 0;
	n = snprintf(text, sizeof text, "$PESC,SWV,%s", version);
	for (i = 1; i < n; i++)
		sum ^= text[i];
	n += snprintf(text + n, sizeof text - n, "*%02X\r\n", sum);
	send(d, text, n);
}

/* The words of PS key key in the file name (at most PS_MAX); -1 when the key is not set. */
static int ps_get(const char *dir, const char *name, unsigned key, unsigned short *words)
{
	char p[512], line[1024];
	FILE *f = fopen(file_in(p, dir, name), "r");
	unsigned k;
	int n = -1, at = 0, step;

	while (f && n < 0 && fgets(line, sizeof line, f) && !(at = 0))
		if (sscanf(line, "&%x =%n", &k, &at) == 1 && at && k == key)
			for (n = 0; n < PS_MAX && sscanf(line + at, "%hx%n", &words[n], &step) == 1; n++)
				at += step;
	if (f)
		fclose(f);
	return n;
}

/* Sets PS key key to n words in the file name, or clears it when n < 0. */
static BOOL ps_put(const char *dir, const char *name, unsigned key, const unsigned char *words, int n)
{
	char p[512], q[512], line[1024];
	FILE *in = fopen(file_in(p, dir, name), "r"), *out = fopen(file_in(q, dir, "pskeys.new"), "w");
	unsigned k;
	int i;

	while (in && out && fgets(line, sizeof line, in))
		if (sscanf(line, "&%x", &k) != 1 || k != key)
			fputs(line, out);
	if (in)
		fclose(in);
	if (!out)
		return 0;
	if (n >= 0) {
		fprintf(out, "&%04x =", key);
		for (i = 0; i < n; i++)
			fprintf(out, " %04x", u16(words + 2 * i));
		fputc('\n', out);
	}
	return fclose(out) == 0 && rename(q, p) == 0;
}

/* The BCSP CRC of n bytes: CRC-CCITT by nibbles from 0xFFFF, bit-reversed (sent high byte first). */
static unsigned bcsp_crc(const unsigned char *p, int n)
{
	static const unsigned short table[16] = {
		0x0000, 0x1081, 0x2102, 0x3183, 0x4204, 0x5285, 0x6306, 0x7387,
		0x8408, 0x9489, 0xa50a, 0xb58b, 0xc60c, 0xd68d, 0xe70e, 0xf78f,
	};
	unsigned crc = 0xFFFF, rev = 0;
	int i;

	for (i = 0; i < n; i++) {
		crc = (crc >> 4) ^ table[(crc ^ p[i]) & 15];
		crc = (crc >> 4) ^ table[(crc ^ (p[i] >> 4)) & 15];
	}
	for (i = 0; i < 16; i++, crc >>= 1)
		rev = rev << 1 | (crc & 1);
	return rev;
}

/* Queues a BCSP packet from the module; reliable ones carry the next sequence number and
 * acknowledge the host's last packet. */
static void bcsp_send(struct dev *d, int channel, int reliable, const unsigned char *payload, int n)
{
	unsigned char p[4096 + 6];
	unsigned crc;

	p[0] = 0x40 | (reliable ? 0x80 | (d->bt_ack & 7) << 3 | (d->bt_seq++ & 7) : 0);
	p[1] = (n & 15) << 4 | channel;
	p[2] = n >> 4;
	p[3] = ~(p[0] + p[1] + p[2]);
	memcpy(p + 4, payload, n);
	crc = bcsp_crc(p, n + 4);
	p[n + 4] = crc >> 8;
	p[n + 5] = crc;
	send(d, p, n + 6);
}

/* A BCCMD request (type 0 get, 2 set) on the PS keys; the reply echoes it as type 1 with a status:
 * 0 ok, 1 no such varid, 2 too big, 3 no value. */
static void bccmd(struct dev *d, const unsigned char *req, int n)
{
	unsigned char r[4096], copy[0x10000];
	unsigned short words[PS_MAX];
	unsigned words_in, key, len;
	int status = 0, have, i;

	if (n < 18 || (int)u16(req + 2) * 2 > n || (u16(req) != 0 && u16(req) != 2))
		return;
	words_in = u16(req + 2);
	key = u16(req + 10);
	len = u16(req + 12);
	memcpy(r, req, words_in * 2);
	switch (u16(req + 6)) {
	case 0x3006: /* PS size */
		if ((have = ps_get(d->dir, "pskeys", key, words)) < 0)
			status = 3;
		else
			put16(r + 12, have);
		break;
	case 0x7003: /* PS get or set: key, length in words, store, data */
		if (16 + 2 * len > words_in * 2)
			status = 2;
		else if (u16(req) == 2)
			status = len > PS_MAX ? 2 : !ps_put(d->dir, "pskeys", key, req + 16, len) ? 8 : 0;
		else if ((have = ps_get(d->dir, "pskeys", key, words)) < 0)
			status = 3;
		else
			for (i = 0; i < (int)len; i++)
				put16(r + 16 + 2 * i, i < have ? words[i] : 0);
		break;
	case 0x500C: /* PS clear */
		ps_put(d->dir, "pskeys", key, NULL, -1);
		break;
	case 0x000C: /* factory set: the keys as they are become the factory's */
		have = slurp(d->dir, "pskeys", copy, sizeof copy);
		status = spill(d->dir, "pskeys.factory", copy, have, "wb") ? 0 : 8;
		break;
	case 0x4002: /* warm reset: no reply */
		return;
	default:
		status = 1;
	}
	put16(r, 1);
	put16(r + 8, status);
	bcsp_send(d, 2, 1, r, words_in * 2);
}

/* DFU states the module passes through. */
enum { APP_IDLE = 0, APP_DETACH = 1, DFU_IDLE = 2, DFU_DNLOAD_IDLE = 5 };

/* A DFU request (8-byte setup packet and data); the reply is [status: 0 ack, 2 stall][length][data].
 * Detach then reset takes the module into DFU mode, a reset there back to its firmware; each
 * download block is appended to bluetooth.bin, block 0 starting it anew. */
static void dfu(struct dev *d, const unsigned char *req, int n)
{
	unsigned char r[16] = { 0 };
	int dfu_mode = d->bt_state >= DFU_IDLE, len = 0, size = n >= 8 ? u16(req + 6) : 0;

	switch (n >= 8 ? req[0] << 8 | req[1] : 0) {
	case 0xC108: /* GETDEVICE: class, subclass, protocol, vendor, product, release */
		put16(r + 4, dfu_mode ? 0xFE : 0xE0);
		put16(r + 6, 0x01);
		put16(r + 8, dfu_mode ? 0x00 : 0x01);
		put16(r + 10, VENDOR_ID);
		put16(r + 12, 0x0101);
		put16(r + 14, 0x0100);
		len = 12;
		break;
	case 0xC109: /* GETFUNCT: attributes (download), detach timeout, transfer size */
		put16(r + 4, 0x0001);
		put16(r + 6, 1000);
		put16(r + 8, 1023);
		len = 6;
		break;
	case 0x2100: /* DETACH */
		if (d->bt_state == APP_IDLE)
			d->bt_state = APP_DETACH;
		break;
	case 0x4107: /* RESET: no reply */
		d->bt_state = d->bt_state == APP_DETACH ? DFU_IDLE : APP_IDLE;
		return;
	case 0xA105: /* GETSTATE */
		r[4] = d->bt_state;
		len = 1;
		break;
	case 0xA103: /* GETSTATUS: status, poll timeout (24 bits), state, string index */
		r[8] = d->bt_state;
		len = 6;
		break;
	case 0x2104: /* CLRSTATUS */
		break;
	case 0x2101: /* DNLOAD */
		if (dfu_mode && size == n - 8 && spill(d->dir, "bluetooth.bin", req + 8, size, u16(req + 2) ? "ab" : "wb"))
			d->bt_state = size ? DFU_DNLOAD_IDLE : DFU_IDLE;
		else
			r[0] = 2;
		break;
	default:
		r[0] = 2;
	}
	r[2] = len;
	bcsp_send(d, 12, 1, r, 4 + len);
}

/* One BCSP packet from the host, with its CRC: link setup on channel 1 (answered each time it is
 * asked; a sync starts a new link), BCCMD on channel 2, DFU on channel 12. */
static void bcsp_packet(struct dev *d, const unsigned char *p, int n)
{
	static const unsigned char sync[] = { 0xDA, 0xDC, 0xED, 0xED }, sync_resp[] = { 0xAC, 0xAF, 0xEF, 0xEE };
	static const unsigned char conf[] = { 0xAD, 0xEF, 0xAC, 0xED }, conf_resp[] = { 0xDE, 0xAD, 0xD0, 0xD0 };
	int len = n >= 6 ? (p[1] >> 4 | p[2] << 4) : -1, channel = n >= 6 ? p[1] & 15 : -1;

	if (n != len + 6 || !(p[0] & 0x40) || (unsigned char)~(p[0] + p[1] + p[2]) != p[3]
	    || bcsp_crc(p, n - 2) != (unsigned)(p[n - 2] << 8 | p[n - 1]))
		return;
	if (p[0] & 0x80)
		d->bt_ack = (p[0] + 1) & 7;
	if (channel == 1 && len == 4 && !memcmp(p + 4, sync, 4)) {
		d->bt_seq = d->bt_ack = 0;
		bcsp_send(d, 1, 0, sync_resp, 4);
	} else if (channel == 1 && len == 4 && !memcmp(p + 4, conf, 4))
		bcsp_send(d, 1, 0, conf_resp, 4);
	else if (channel == 2)
		bccmd(d, p + 4, len);
	else if (channel == 12)
		dfu(d, p + 4, len);
}

/* One packet to the BLE bootloader, [3 + n][(command + data) & 0xFF][command][data], addresses and
 * sizes big-endian. Only GET_STATUS (the last command's status: 0x40 ok, 0x41 unknown command,
 * 0x42 invalid, 0x43 bad address, 0x44 flash fail) and MEMORY_READ (the bytes) are answered.
 * Programming flash clears bits only: a byte that needs a set bit needs its sector erased first. */
static void ble_packet(struct dev *d, const unsigned char *p, int n)
{
	unsigned char sum = 0, buf[256];
	unsigned addr = n >= 7 ? be32(p + 3) : 0, size = n >= 11 ? be32(p + 7) : 0;
	int i, status = 0x40;

	if (n < 3) /* the host's ACK (CC) after each answer, or its sync bytes */
		return;
	for (i = 2; i < n; i++)
		sum += p[i];
	if (p[0] != n || p[1] != sum)
		status = 0x42;
	else
		switch (p[2]) {
		case 0x20: /* PING */
			break;
		case 0x21: /* DOWNLOAD: address, size */
			if (n != 11 || addr > mems[BLE].size || size > mems[BLE].size - addr)
				status = 0x43;
			d->ble_addr = addr;
			d->ble_left = status == 0x40 ? size : 0;
			break;
		case 0x23: /* GET_STATUS */
			buf[0] = d->ble_status;
			send(d, buf, 1);
			return;
		case 0x24: /* SEND_DATA */
			size = n - 3;
			if (size > d->ble_left)
				status = 0x42;
			else if (!mem_io(d->dir, BLE, d->ble_addr, buf, size, READ))
				status = 0x44;
			for (i = 0; status == 0x40 && i < (int)size; i++)
				if ((buf[i] & p[3 + i]) != p[3 + i])
					status = 0x44;
			if (status == 0x40 && !mem_io(d->dir, BLE, d->ble_addr, (void *)(p + 3), size, WRITE))
				status = 0x44;
			if (status == 0x40) {
				d->ble_addr += size;
				d->ble_left -= size;
			}
			break;
		case 0x26: /* SECTOR_ERASE: the 4 KiB sector holding the address */
			if (n != 7 || !mem_io(d->dir, BLE, addr & ~0xFFFu, NULL, 0x1000, ERASE))
				status = 0x43;
			break;
		case 0x2A: /* MEMORY_READ: address, 0, count */
			size = n == 9 ? p[7] << 8 | p[8] : 0;
			if (n != 9 || size > sizeof buf || !mem_io(d->dir, BLE, addr, buf, size, READ))
				status = 0x43;
			else
				send(d, buf, size);
			break;
		case 0x2C: /* BANK_ERASE */
			mem_io(d->dir, BLE, 0, NULL, mems[BLE].size, ERASE);
			break;
		default:
			status = 0x41;
		}
	d->ble_status = status;
}

/* One write carries one packet, for the peer that the running ramcode connects. */
BOOL uart_write(struct dev *d, const unsigned char *data, int offset, int length)
{
	if (!boot_ok(d))
		return 0;
	pthread_mutex_lock(&uart);
	switch (running(d)) {
	case RC_BLUETOOTH:
		bcsp_packet(d, data + offset, length);
		break;
	case RC_BLUETOOTH_LE:
		ble_packet(d, data + offset, length);
		break;
	case RC_GPS:
		gps_sentence(d, data + offset, length);
		break;
	case RC_POLL:
		poll_packet(d, data + offset, length);
		break;
	}
	pthread_mutex_unlock(&uart);
	return 1;
}

/* The next packet the peer sent, up to length bytes; 0 once timeout ms passed without any. */
int uart_read(struct dev *d, unsigned char *buf, int offset, int length, int timeout)
{
	int n = 0;

	if (!boot_ok(d))
		return -1;
	pthread_mutex_lock(&uart);
	if (d->packets) {
		n = d->sizes[0] < length ? d->sizes[0] : length;
		memcpy(buf + offset, d->reply, n);
		memmove(d->reply, d->reply + n, d->reply_len -= n);
		if (!(d->sizes[0] -= n))
			memmove(d->sizes, d->sizes + 1, --d->packets * sizeof *d->sizes);
	}
	pthread_mutex_unlock(&uart);
	if (!n)
		usleep(timeout * 1000);
	return n;
}

BOOL uart_set_baudrate(struct dev *d, unsigned baudrate) { return boot_ok(d); }

/* ---- Test mode ---- */

/* Keeps a line of text in the file name, on a unit in test mode. */
static BOOL note(struct dev *d, const char *name, const char *format, ...)
{
	char text[128];
	va_list args;

	if (!test_ok(d))
		return 0;
	va_start(args, format);
	vsnprintf(text, sizeof text, format, args);
	va_end(args);
	put(d->dir, name, text);
	return 1;
}

/* The flag file name is there while on. */
static BOOL flag(struct dev *d, const char *name, BOOL on)
{
	if (!test_ok(d))
		return 0;
	put(d->dir, name, on ? "" : NULL);
	return 1;
}

BOOL testmode_audio_play_tone(struct dev *d, unsigned short tone) { return note(d, "audio", "tone %u\n", tone); }
BOOL testmode_audio_play_voice(struct dev *d, unsigned short voice) { return note(d, "audio", "voice %u\n", voice); }
BOOL testmode_display_set_brightness(struct dev *d, unsigned char level) { return note(d, "brightness", "%u\n", level); }
BOOL testmode_set_smartcord_led(struct dev *d, BOOL on) { return flag(d, "led", on); }
BOOL testmode_set_main_testmode(struct dev *d, BOOL on) { return flag(d, "main_testmode", on); }

/* Fills a rectangle of the display with one 16-bit colour; one outside the display fails. */
BOOL testmode_display_fill_rect(struct dev *d, unsigned short x, unsigned short y, unsigned short width,
				unsigned short height, unsigned short color)
{
	unsigned short line[DISPLAY_W];
	int i;

	if (!test_ok(d) || x + width > DISPLAY_W || y + height > DISPLAY_H)
		return 0;
	for (i = 0; i < width; i++)
		line[i] = color;
	for (i = 0; i < height; i++)
		if (!mem_io(d->dir, DISPLAY, ((y + i) * DISPLAY_W + x) * 2, line, width * 2, WRITE))
			return 0;
	return 1;
}

/* The EEPROM offset of preference id, from the preference table the bootloader reads (count at
 * EEPROM 0x14, flash pointer at 0x18, 24-byte entries of id, address, ...). */
static BOOL pref_offset(struct dev *d, unsigned id, unsigned *offset)
{
	unsigned count, table, entry[6], i;

	if (!test_ok(d) || !mem_io(d->dir, EEPROM, 0x14, &count, 4, READ) || !mem_io(d->dir, EEPROM, 0x18, &table, 4, READ))
		return 0;
	for (i = 0; i < count && i < 64 && mem_io(d->dir, FLASH, table + i * 24, entry, sizeof entry, READ); i++)
		if (entry[0] == id) {
			*offset = entry[1] - 0x14000000;
			return 1;
		}
	return 0;
}

BOOL testmode_set_preference(struct dev *d, unsigned char pref, unsigned value)
{
	unsigned offset;
	return pref_offset(d, pref, &offset) && mem_io(d->dir, EEPROM, offset, &value, 4, WRITE);
}

BOOL testmode_get_preference(struct dev *d, unsigned char pref, unsigned *value)
{
	unsigned offset;
	return pref_offset(d, pref, &offset) && mem_io(d->dir, EEPROM, offset, value, 4, READ);
}

/* The position the host sets overrides the GPS receiver's until it is cleared; without one the
 * unit has no position. */
BOOL testmode_set_location(struct dev *d, double latitude, double longitude, unsigned short heading, unsigned short speed)
{
	return note(d, "location", "%.7f %.7f %u %u\n", latitude, longitude, heading, speed);
}

BOOL testmode_get_location(struct dev *d, double *latitude, double *longitude, unsigned short *heading, unsigned short *speed)
{
	char text[128];
	return test_ok(d) && sscanf(get(d->dir, "location", text, sizeof text), "%lf %lf %hu %hu", latitude, longitude, heading, speed) == 4;
}

BOOL testmode_get_location_override(struct dev *d, unsigned char *status)
{
	if (!test_ok(d))
		return 0;
	*status = has(d->dir, "location");
	return 1;
}

BOOL testmode_clear_location_override(struct dev *d) { return flag(d, "location", 0); }

/* Copies the records the unit keeps in the file name (size bytes each, at most count) to buf;
 * their number, -1 outside test mode. */
static int records(struct dev *d, const char *name, int size, int count, void *buf, int len)
{
	return test_ok(d) ? slurp(d->dir, name, buf, len < size * count ? len : size * count) / size : -1;
}

int testmode_get_signal_tracking_regions(struct dev *d, void *buf, int len) { return records(d, "regions.bin", 28, 10, buf, len); }
int testmode_get_marker_cache(struct dev *d, void *buf, int len) { return records(d, "markers.bin", 52, 16, buf, len); }

/* ---- Trace ---- */

/* The id is enabled in trace_ids. */
static int trace_on(struct dev *d, unsigned id)
{
	char p[512];
	FILE *f = fopen(file_in(p, d->dir, "trace_ids"), "r");
	unsigned k;
	int on = 0;

	while (f && !on && fscanf(f, "%x", &k) == 1)
		on = k == id;
	if (f)
		fclose(f);
	return on;
}

BOOL testmode_trace_enable(struct dev *d, unsigned short id)
{
	char line[16];
	int n = snprintf(line, sizeof line, "%x\n", id);
	return test_ok(d) && (trace_on(d, id) || spill(d->dir, "trace_ids", line, n, "ab"));
}

BOOL testmode_trace_disable(struct dev *d, unsigned short id)
{
	char p[512];
	unsigned ids[256], k;
	int n = 0, i;
	FILE *f;

	if (!test_ok(d))
		return 0;
	if ((f = fopen(file_in(p, d->dir, "trace_ids"), "r"))) {
		while (n < 256 && fscanf(f, "%x", &k) == 1)
			if (k != id)
				ids[n++] = k;
		fclose(f);
	}
	if (!(f = fopen(p, "w")))
		return 0;
	for (i = 0; i < n; i++)
		fprintf(f, "%x\n", ids[i]);
	return fclose(f) == 0;
}

/* Data injected for an enabled id is appended to trace.bin as a V1 packet: EF BE, length, id,
 * message 0, ticks of 5 ms since the unit started its firmware, power-up count 0, reserved 0.
 * Data for an id not enabled is dropped. */
BOOL testmode_trace_inject(struct dev *d, unsigned short id, const unsigned char *data, int len)
{
	unsigned char h[16] = { 0xEF, 0xBE };
	struct stat st;
	struct timespec now;
	char p[512];
	unsigned ticks;

	if (!test_ok(d) || len < 0 || len > 0xFFFF - 16 || stat(file_in(p, d->dir, "testmode"), &st))
		return 0;
	if (!trace_on(d, id))
		return 1;
	clock_gettime(CLOCK_REALTIME, &now);
	ticks = ((now.tv_sec - st.st_mtim.tv_sec) * 1000 + (now.tv_nsec - st.st_mtim.tv_nsec) / 1000000) / 5;
	put16(h + 2, 16 + len);
	put16(h + 4, id);
	put16(h + 8, ticks);
	put16(h + 10, ticks >> 16);
	return spill(d->dir, "trace.bin", h, 16, "ab") && spill(d->dir, "trace.bin", data, len, "ab");
}

/* Takes up to len bytes from the front of trace.bin (its first MiB); their count, -1 outside
 * test mode. */
int testmode_trace_read(struct dev *d, unsigned char *buf, int len)
{
	unsigned char *all = malloc(0x100000);
	int n = all && test_ok(d) ? slurp(d->dir, "trace.bin", all, 0x100000) : -1;
	int got = n < len ? n : len;

	if (got >= 0) {
		memcpy(buf, all, got);
		if (!spill(d->dir, "trace.bin", all + got, n - got, "wb"))
			got = -1;
	}
	free(all);
	return got;
}

BOOL testmode_trace_flush(struct dev *d) { return flag(d, "trace.bin", 0); }

/* ---- SPI ---- */

/* What an SPI write gave is kept in spi_<part>.bin; the count of bytes sent, -1 outside test mode. */
static int spi_keep(struct dev *d, const char *part, const void *buf, int len)
{
	char name[64];

	snprintf(name, sizeof name, "spi_%s.bin", part);
	return test_ok(d) && spill(d->dir, name, buf, len, "wb") ? len : -1;
}

int spi_write_adf4159_reg(struct dev *d, const void *buf, int len) { return spi_keep(d, "adf4159", buf, len); }
int spi_write_lmx2430_1_reg(struct dev *d, const void *buf, int len) { return spi_keep(d, "lmx2430_1", buf, len); }
int spi_write_lmx2430_2_reg(struct dev *d, const void *buf, int len) { return spi_keep(d, "lmx2430_2", buf, len); }
int spi_write_dac084s085_reg(struct dev *d, const void *buf, int len) { return spi_keep(d, "dac084s085", buf, len); }
int spi_data_write(struct dev *d, const void *buf, int len) { return spi_keep(d, "data", buf, len); }
int spi_start_scheduler_sweep(struct dev *d, const void *buf, int len) { return spi_keep(d, "sweep", buf, len); }

/* The bytes looped back are those sent: buf is left as it is. */
int spi_data_loopback(struct dev *d, void *buf, int len) { return test_ok(d) ? len : -1; }

/* The ADC's samples, from spi_adc.bin; their count. */
int spi_adc_read(struct dev *d, void *buf, int len) { return test_ok(d) ? slurp(d->dir, "spi_adc.bin", buf, len) : -1; }
