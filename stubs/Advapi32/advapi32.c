/* Stand-in for the Windows CryptoAPI in Advapi32.dll: the six functions Encryption.ComputeHashGuid
   imports, with a real MD5 (CALG_MD5). Built as libAdvapi32.so, which Mono finds for "Advapi32.dll".
   DWORD arguments are 32-bit, as the C# declarations pass UInt32. */
#include <math.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef struct { uint32_t h[4]; uint64_t len; uint8_t buf[64]; } md5_t;

static uint32_t K[64];
static const int S[16] = { 7, 12, 17, 22, 5, 9, 14, 20, 4, 11, 16, 23, 6, 10, 15, 21 };

static void md5_block( md5_t *c, const uint8_t *p )
{
    uint32_t m[16], a = c->h[0], b = c->h[1], d = c->h[3], cc = c->h[2];
    for ( int i = 0; i < 16; i++ )
        m[i] = p[i * 4] | p[i * 4 + 1] << 8 | p[i * 4 + 2] << 16 | (uint32_t)p[i * 4 + 3] << 24;
    for ( int i = 0; i < 64; i++ )
    {
        uint32_t f; int g;
        if ( i < 16 ) { f = ( b & cc ) | ( ~b & d ); g = i; }
        else if ( i < 32 ) { f = ( d & b ) | ( ~d & cc ); g = ( 5 * i + 1 ) % 16; }
        else if ( i < 48 ) { f = b ^ cc ^ d; g = ( 3 * i + 5 ) % 16; }
        else { f = cc ^ ( b | ~d ); g = ( 7 * i ) % 16; }
        uint32_t t = a + f + K[i] + m[g];
        int s = S[( i / 16 ) * 4 + i % 4];
        a = d; d = cc; cc = b;
        b += ( t << s ) | ( t >> ( 32 - s ) );
    }
    c->h[0] += a; c->h[1] += b; c->h[2] += cc; c->h[3] += d;
}

static void md5_update( md5_t *c, const uint8_t *p, uint64_t n )
{
    while ( n-- )
    {
        c->buf[c->len++ % 64] = *p++;
        if ( c->len % 64 == 0 )
            md5_block( c, c->buf );
    }
}

static void md5_final( md5_t c, uint8_t out[16] )
{
    uint64_t bits = c.len * 8;
    uint8_t pad = 0x80, zero = 0, lenb[8];
    md5_update( &c, &pad, 1 );
    while ( c.len % 64 != 56 )
        md5_update( &c, &zero, 1 );
    for ( int i = 0; i < 8; i++ )
        lenb[i] = (uint8_t)( bits >> ( 8 * i ) );
    md5_update( &c, lenb, 8 );
    for ( int i = 0; i < 16; i++ )
        out[i] = (uint8_t)( c.h[i / 4] >> ( 8 * ( i % 4 ) ) );
}

int CryptAcquireContextW( void **phProv, const uint16_t *container, const uint16_t *provider, uint32_t provType, uint32_t flags )
{
    for ( int i = 0; i < 64; i++ )
        K[i] = (uint32_t)floor( fabs( sin( i + 1.0 ) ) * 4294967296.0 );
    *phProv = malloc( 1 );
    return *phProv != NULL;
}

int CryptCreateHash( void *hProv, uint32_t algid, void *hKey, uint32_t flags, void **phHash )
{
    if ( hProv == NULL || algid != 0x8003 )
        return 0;
    md5_t *c = calloc( 1, sizeof( md5_t ) );
    if ( c == NULL )
        return 0;
    c->h[0] = 0x67452301; c->h[1] = 0xefcdab89; c->h[2] = 0x98badcfe; c->h[3] = 0x10325476;
    *phHash = c;
    return 1;
}

int CryptHashData( void *hHash, const uint8_t *data, uint32_t len, uint32_t flags )
{
    if ( hHash == NULL )
        return 0;
    md5_update( hHash, data, len );
    return 1;
}

int CryptGetHashParam( void *hHash, uint32_t param, uint8_t *data, uint32_t *len, uint32_t flags )
{
    /* HP_HASHVAL only; a short buffer gets the size needed and fails */
    if ( hHash == NULL || param != 2 )
        return 0;
    if ( data == NULL || *len < 16 )
    {
        *len = 16;
        return 0;
    }
    md5_final( *(md5_t *)hHash, data );
    *len = 16;
    return 1;
}

int CryptDestroyHash( void *hHash )
{
    free( hHash );
    return hHash != NULL;
}

int CryptReleaseContext( void *hProv, uint32_t flags )
{
    free( hProv );
    return hProv != NULL;
}
