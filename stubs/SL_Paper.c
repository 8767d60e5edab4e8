/* Stand-in for the MF-800U reader display's SL_Paper.dll, for running the wrappers without the
 * device (stubs/Stubs.targets builds it into SL_Paper.dll.so). It keeps the display's time data
 * (TIME_LEN bytes, as WriteTime is given them) in the process and prints what the display shows
 * on stderr. Calls return 0 on success, else 1. */
#include <stdint.h>
#include <stdio.h>
#include <string.h>

#define TIME_LEN 7

static unsigned char time_data[TIME_LEN];

int ReadTime(int16_t icdev, unsigned char *pData, unsigned char *pLen)
{
    memcpy(pData, time_data, TIME_LEN);
    *pLen = TIME_LEN;
    return 0;
}

int WriteTime(int16_t icdev, const unsigned char *pData)
{
    memcpy(time_data, pData, TIME_LEN);
    return 0;
}

int DisPlayTime(int16_t icdev, unsigned char bShowFlag)
{
    if (bShowFlag > 1)
        return 1;
    if (bShowFlag) {
        fprintf(stderr, "SL_Paper stand-in: display shows the time");
        for (int i = 0; i < TIME_LEN; i++)
            fprintf(stderr, " %02X", time_data[i]);
        fprintf(stderr, "\n");
    } else
        fprintf(stderr, "SL_Paper stand-in: display hides the time\n");
    return 0;
}

int DisPlayString(int16_t icdev, const unsigned char *pData, unsigned char Len)
{
    fprintf(stderr, "SL_Paper stand-in: display shows \"%.*s\"\n", Len, (const char *)pData);
    return 0;
}
