/* Stand-in for the MF-800U reader's driver MasterRD.dll, for running the wrappers without the
 * device (stubs/Stubs.targets builds it into MasterRD.dll.so). It simulates one reader on a serial
 * port and one Mifare One S50 card in its field: 64 blocks of 16 bytes, a trailer in every fourth
 * block. Its state lives in the process; icdev is accepted whatever its value. Every call returns
 * 0 on success and 1 on failure, and every call but lib_ver and rf_init_com fails while the port
 * is closed. */
#include <stdint.h>
#include <stdio.h>
#include <string.h>

#define NEED_PORT if (!port_open) return 1

enum { IDLE, READY, ACTIVE, HALTED }; /* card states */

static const unsigned char serial[4] = { 0x3A, 0x7C, 0x51, 0xE2 };
static unsigned char blocks[64][16];
static int port_open, antenna = 1, type = 'A', card = IDLE, auth_sector = -1;
static int16_t device_number;

__attribute__((constructor)) static void make_card(void)
{
    static const unsigned char access[4] = { 0xFF, 0x07, 0x80, 0x69 };
    memcpy(blocks[0], serial, 4);
    blocks[0][4] = serial[0] ^ serial[1] ^ serial[2] ^ serial[3];
    for (int trailer = 3; trailer < 64; trailer += 4) {
        memset(blocks[trailer], 0xFF, 16);
        memcpy(blocks[trailer] + 6, access, 4);
    }
}

static void drop_card(void)
{
    card = IDLE;
    auth_sector = -1;
}

int lib_ver(uint32_t *pVer)
{
    *pVer = 0x0102;
    return 0;
}

int rf_init_com(int32_t port, int32_t baud)
{
    static const int32_t rates[] = { 9600, 14400, 19200, 28800, 38400, 57600, 115200 };
    for (int i = 0; i < 7; i++)
        if (baud == rates[i]) {
            port_open = 1;
            return 0;
        }
    return 1;
}

int rf_ClosePort(void)
{
    NEED_PORT;
    port_open = 0;
    return 0;
}

int rf_get_model(int16_t icdev, unsigned char *pVersion, unsigned char *pLen)
{
    static const char model[] = "MF-800U";
    NEED_PORT;
    memcpy(pVersion, model, sizeof model - 1);
    *pLen = sizeof model - 1;
    return 0;
}

int rf_init_device_number(int16_t icdev)
{
    NEED_PORT;
    device_number = icdev;
    return 0;
}

int rf_get_device_number(int16_t *icdev)
{
    NEED_PORT;
    *icdev = device_number;
    return 0;
}

int rf_init_type(int16_t icdev, unsigned char t)
{
    NEED_PORT;
    if (t == 0 || !strchr("ABrs1", t))
        return 1;
    type = t;
    if (type != 'A')
        drop_card();
    return 0;
}

int rf_antenna_sta(int16_t icdev, unsigned char model)
{
    NEED_PORT;
    if (model > 1)
        return 1;
    antenna = model;
    if (!antenna)
        drop_card();
    return 0;
}

int rf_light(int16_t icdev, unsigned char color)
{
    static const char *names[] = { "off", "red", "green", "yellow" };
    NEED_PORT;
    if (color > 3)
        return 1;
    fprintf(stderr, "MasterRD stand-in: light %s\n", names[color]);
    return 0;
}

int rf_beep(int16_t icdev, unsigned char msec)
{
    NEED_PORT;
    fprintf(stderr, "MasterRD stand-in: beep for %u ms\n", msec);
    return 0;
}

int rf_request(int16_t icdev, unsigned char mode, uint16_t *pTagType)
{
    NEED_PORT;
    if (!antenna || type != 'A' || !(mode == 0x52 || (mode == 0x26 && card != HALTED)))
        return 1;
    *pTagType = 0x0400;
    card = READY;
    auth_sector = -1;
    return 0;
}

int rf_anticoll(int16_t icdev, unsigned char bcnt, unsigned char *pSnr, unsigned char *srcLen)
{
    NEED_PORT;
    if (card != READY)
        return 1;
    *srcLen = bcnt < 4 ? bcnt : 4;
    memcpy(pSnr, serial, *srcLen);
    return 0;
}

int rf_select(int16_t icdev, const unsigned char *pSnr, unsigned char srcLen, signed char *Size)
{
    NEED_PORT;
    if (card != READY || srcLen != 4 || memcmp(pSnr, serial, 4))
        return 1;
    card = ACTIVE;
    *Size = 0x08;
    return 0;
}

int rf_halt(int16_t icdev)
{
    NEED_PORT;
    if (card != ACTIVE)
        return 1;
    drop_card();
    card = HALTED;
    return 0;
}

int rf_M1_authentication2(int16_t icdev, unsigned char mode, unsigned char secnr, const unsigned char *pKey)
{
    NEED_PORT;
    if (card != ACTIVE)
        return 1;
    auth_sector = -1;
    if (secnr > 15 || (mode != 0x60 && mode != 0x61)
        || memcmp(pKey, blocks[secnr * 4 + 3] + (mode == 0x60 ? 0 : 10), 6))
        return 1;
    auth_sector = secnr;
    return 0;
}

/* The block adr if the port is open and adr lies in the authenticated sector, else NULL. */
static unsigned char *block(unsigned char adr)
{
    return port_open && adr < 64 && adr / 4 == auth_sector ? blocks[adr] : NULL;
}

static void put_le(unsigned char *p, uint32_t v)
{
    for (int i = 0; i < 4; i++)
        p[i] = (unsigned char)(v >> 8 * i);
}

static uint32_t get_le(const unsigned char *p)
{
    return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24;
}

/* A value block: value, its inverse, value, then adr, ~adr, adr, ~adr. */
static void put_value(unsigned char *b, uint32_t value, unsigned char adr)
{
    put_le(b, value);
    put_le(b + 4, ~value);
    put_le(b + 8, value);
    b[12] = b[14] = adr;
    b[13] = b[15] = (unsigned char)~adr;
}

static int get_value(const unsigned char *b, uint32_t *value)
{
    *value = get_le(b);
    return !(get_le(b + 4) == ~*value && get_le(b + 8) == *value && b[12] == b[14] && b[13] == b[15]
             && (b[12] ^ b[13]) == 0xFF);
}

int rf_M1_read(int16_t icdev, unsigned char adr, unsigned char *pData, unsigned char *pLen)
{
    unsigned char *b = block(adr);
    if (!b)
        return 1;
    memcpy(pData, b, 16);
    *pLen = 16;
    return 0;
}

int rf_M1_write(int16_t icdev, unsigned char adr, const unsigned char *pData)
{
    unsigned char *b = block(adr);
    if (!b || adr == 0)
        return 1;
    memcpy(b, pData, 16);
    return 0;
}

int rf_M1_initval(int16_t icdev, unsigned char adr, int32_t value)
{
    unsigned char *b = block(adr);
    if (!b || adr == 0)
        return 1;
    put_value(b, (uint32_t)value, adr);
    return 0;
}

int rf_M1_readval(int16_t icdev, unsigned char adr, int32_t *pValue)
{
    unsigned char *b = block(adr);
    uint32_t value;
    if (!b || get_value(b, &value))
        return 1;
    *pValue = (int32_t)value;
    return 0;
}

/* Adds delta to the value block adr and stores the sum back in it. */
static int add_value(unsigned char adr, uint32_t delta)
{
    unsigned char *b = block(adr);
    uint32_t current;
    if (!b || get_value(b, &current))
        return 1;
    put_value(b, current + delta, b[12]);
    return 0;
}

int rf_M1_increment(int16_t icdev, unsigned char adr, int32_t value)
{
    return add_value(adr, (uint32_t)value);
}

int rf_M1_decrement(int16_t icdev, unsigned char adr, int32_t value)
{
    return add_value(adr, -(uint32_t)value);
}
