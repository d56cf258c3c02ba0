/*
 * Stand-in for Windows' advapi32.dll, for ControlSID under Mono on Linux: Windows' account lookup
 * over the Unix accounts. An account "name" or "DOMAIN\name" is resolved with getpwnam; its SID is
 * S-1-22-1-<uid>, the form that Samba gives Unix accounts, and its domain "Unix User". Built with
 * gcc as libadvapi32.so beside Uteis.Comum.dll, where Mono's P/Invoke finds "advapi32.dll". Errors
 * go through errno, which Mono hands to Marshal.GetLastWin32Error.
 */
#include <errno.h>
#include <pwd.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NONE_MAPPED 1332
#define SID_TYPE_USER 1

static const char DOMINIO[] = "Unix User";

/* Binary SID: revision, count of sub-authorities, 48-bit authority (big-endian), then each
 * sub-authority as a 32-bit little-endian number. */
#define TAMANHO_SID (8 + 2 * 4)

int LookupAccountName(const char *systemName, const char *accountName, unsigned char *sid,
                      int *cbSid, char *referencedDomainName, int *cbReferencedDomainName, int *use)
{
    const char *nome = strrchr(accountName, '\\');
    struct passwd *conta = getpwnam(nome != NULL ? nome + 1 : accountName);
    uint32_t subAutoridades[2];
    int i;

    (void)systemName;

    if (conta == NULL)
    {
        errno = ERROR_NONE_MAPPED;
        return 0;
    }

    if (*cbSid < TAMANHO_SID || *cbReferencedDomainName < (int)sizeof(DOMINIO))
    {
        *cbSid = TAMANHO_SID;
        *cbReferencedDomainName = sizeof(DOMINIO);
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }

    subAutoridades[0] = 1;
    subAutoridades[1] = (uint32_t)conta->pw_uid;

    memset(sid, 0, TAMANHO_SID);
    sid[0] = 1;
    sid[1] = 2;
    sid[7] = 22;

    for (i = 0; i < 2; i++)
    {
        sid[8 + 4 * i] = subAutoridades[i] & 0xff;
        sid[9 + 4 * i] = (subAutoridades[i] >> 8) & 0xff;
        sid[10 + 4 * i] = (subAutoridades[i] >> 16) & 0xff;
        sid[11 + 4 * i] = (subAutoridades[i] >> 24) & 0xff;
    }

    *cbSid = TAMANHO_SID;
    strcpy(referencedDomainName, DOMINIO);
    *cbReferencedDomainName = sizeof(DOMINIO) - 1;
    *use = SID_TYPE_USER;
    return 1;
}

int ConvertSidToStringSid(const unsigned char *sid, char **stringSid)
{
    unsigned long long autoridade = 0;
    char *texto = malloc(16 + 22 + sid[1] * 11);
    int tamanho, i;

    for (i = 2; i < 8; i++)
    {
        autoridade = (autoridade << 8) | sid[i];
    }

    tamanho = sprintf(texto, "S-%u-%llu", sid[0], autoridade);

    for (i = 0; i < sid[1]; i++)
    {
        const unsigned char *parte = sid + 8 + 4 * i;
        tamanho += sprintf(texto + tamanho, "-%u",
                           parte[0] | parte[1] << 8 | parte[2] << 16 | (unsigned)parte[3] << 24);
    }

    *stringSid = texto;
    return 1;
}
