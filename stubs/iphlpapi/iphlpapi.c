/* STAND-IN for Windows' iphlpapi.dll on Linux: SendARP, the one call ShutdownXB makes, built as
 * libiphlpapi.so in the program folder (where Mono finds it for "iphlpapi.dll"). It answers from the
 * kernel's ARP table (/proc/net/arp): the MAC where the address has an entry, else an error code. */
#include <arpa/inet.h>
#include <stdio.h>
#include <string.h>

#define NO_ERROR 0
#define ERROR_BAD_NET_NAME 67
#define ERROR_INVALID_PARAMETER 87

int SendARP(unsigned int DestIP, unsigned int SrcIP, unsigned char *pMacAddr, int *PhyAddrLen)
{
    char wanted[INET_ADDRSTRLEN], line[256], ip[64], hw[64];
    unsigned int mac[6];
    int found = 0;
    (void)SrcIP;
    if (pMacAddr == NULL || PhyAddrLen == NULL || *PhyAddrLen < 6)
        return ERROR_INVALID_PARAMETER;
    inet_ntop(AF_INET, &DestIP, wanted, sizeof wanted);
    FILE *arp = fopen("/proc/net/arp", "r");
    if (arp == NULL)
        return ERROR_BAD_NET_NAME;
    while (!found && fgets(line, sizeof line, arp))
        if (sscanf(line, "%63s %*s %*s %63s", ip, hw) == 2 && strcmp(ip, wanted) == 0 &&
            strcmp(hw, "00:00:00:00:00:00") != 0 &&
            sscanf(hw, "%x:%x:%x:%x:%x:%x", &mac[0], &mac[1], &mac[2], &mac[3], &mac[4], &mac[5]) == 6)
            found = 1;
    fclose(arp);
    if (!found)
        return ERROR_BAD_NET_NAME;
    for (int i = 0; i < 6; i++)
        pMacAddr[i] = (unsigned char)mac[i];
    *PhyAddrLen = 6;
    return NO_ERROR;
}
