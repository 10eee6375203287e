/*
 *  Stand-in for Windows' user32.dll, which is not on these machines: only RegisterWindowMessage,
 *  the one entry that FormMain.WndProc and the Q2 stand-in call. Mono on Linux passes the name
 *  as UTF-8. The same name always gives the same id, different names different ids, in
 *  0xC000-0xFFFF as on Windows; 0 when that range is used up. Ids live as long as the process.
 */
#include <stdlib.h>
#include <string.h>

#define N_FIRST_ID  0xC000
#define N_MAX_NAMES 0x4000

static char *s_apNames[N_MAX_NAMES];
static unsigned s_nNames;

unsigned RegisterWindowMessage( const char *a_pName )
{
    unsigned i;

    for( i = 0; i < s_nNames; i++ )
    {
        if( strcmp( s_apNames[i], a_pName ) == 0 )
            return N_FIRST_ID + i;
    }

    if( s_nNames == N_MAX_NAMES )
        return 0;

    s_apNames[s_nNames] = strdup( a_pName );
    return N_FIRST_ID + s_nNames++;
}
