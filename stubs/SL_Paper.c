/* Stand-in for the MF-800U reader display's SL_Paper.dll, for running the wrappers without the
 * device (stubs/Stubs.targets builds it into SL_Paper.dll.so). It keeps the display's time byte in
 * the process and prints what the display shows on stderr. Calls return 0 on success, else 1. */
#include <stdint.h>
#include <stdio.h>

static unsigned char time_byte;

int ReadTime(int16_t icdev, unsigned char *pData, unsigned char *pLen)
{
    *pData = time_byte;
    *pLen = 1;
    return 0;
}

int WriteTime(int16_t icdev, unsigned char pData)
{
    time_byte = pData;
    return 0;
}

int DisPlayTime(int16_t icdev, unsigned char bShowFlag)
{
    if (bShowFlag > 1)
        return 1;
    if (bShowFlag)
        fprintf(stderr, "SL_Paper stand-in: display shows the time %u\n", time_byte);
    else
        fprintf(stderr, "SL_Paper stand-in: display hides the time\n");
    return 0;
}

int DisPlayString(int16_t icdev, unsigned char pData, unsigned char Len)
{
    fprintf(stderr, "SL_Paper stand-in: display shows the string byte 0x%02X, length %u\n", pData, Len);
    return 0;
}
