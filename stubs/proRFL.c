/*
 * Stand-in for the USB card encoder and its native library proRFL.dll, so that
 * LockNameSpace.LockInterfaceInvoke can run on a machine without the encoder. It is not
 * the maker's library: it holds one encoder and the one card lying on it in memory, and
 * exports only the functions that the class calls, with the signatures of its DllImports.
 * On a machine with the encoder, the real proRFL.dll takes its place.
 *
 * A card's data is text that starts with "551501", then its type: "00" for a blank card,
 * "01" for a guest card, which goes on with the hotel id (8 hex digits), the card number
 * (2 hex digits), the begin and end dates (yyMMddHHmm) and the lock number (1 to 8 bytes).
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define CARD_PREFIX "551501"
#define BLANK_CARD CARD_PREFIX "00"
#define GUEST_CARD CARD_PREFIX "01"
#define READ_BUFFER_SIZE 128
#define LOCK_NO_SIZE 8
#define DATE_SIZE 10
#define HOTEL_SIZE 8
/* where a guest card's fields start in its text */
#define HOTEL_AT 8
#define CARD_NO_AT (HOTEL_AT + HOTEL_SIZE)
#define DATES_AT (CARD_NO_AT + 2)
#define LOCK_NO_AT (DATES_AT + 2 * DATE_SIZE)

/* return codes */
#define OK 0
#define NOT_OPEN 1      /* the encoder is closed */
#define BAD_PARAMETER 2 /* GuestCard: a lock number or date that the card can't hold */
#define OTHER_HOTEL 3   /* CardErase: a guest card of another hotel */
#define INVALID_DATA 4  /* CardErase: data that is not a card's */

/* GetGuestLockNoByCardDataStr's codes */
#define GUEST 0
#define NOT_CARD_DATA 1
#define NOT_THIS_HOTEL 2
#define NOT_GUEST 3

static int encoder_open;
static char card[LOCK_NO_AT + LOCK_NO_SIZE + 1] = BLANK_CARD;

int initializeUSB(unsigned char d12)
{
    encoder_open = 1;
    return OK;
}

void CloseUSB(unsigned char d12)
{
    encoder_open = 0;
}

int Buzzer(int d12, unsigned char t)
{
    return encoder_open ? OK : NOT_OPEN;
}

int ReadCard(int d12, unsigned char *buffData)
{
    if (!encoder_open)
        return NOT_OPEN;
    memset(buffData, 0, READ_BUFFER_SIZE);
    strcpy((char *)buffData, card);
    return OK;
}

int GuestCard(int d12, int dlsCosID, int CardNo, int dai, unsigned char LLock, unsigned char pdoors,
              const char *BDate, const char *EDate, const char *LockNo, char *cardHexStr)
{
    if (!encoder_open)
        return NOT_OPEN;
    if (LockNo == NULL || *LockNo == '\0' || strlen(LockNo) > LOCK_NO_SIZE
        || strlen(BDate) != DATE_SIZE || strlen(EDate) != DATE_SIZE)
        return BAD_PARAMETER;
    sprintf(card, GUEST_CARD "%08X%02X%s%s%s", (unsigned)dlsCosID, CardNo & 0xFF, BDate, EDate, LockNo);
    strcpy(cardHexStr, card);
    return OK;
}

/* Which kind of card the data is, from the side of hotel dlsCoID. */
static int card_kind(int dlsCoID, const char *data)
{
    size_t length = strnlen(data, READ_BUFFER_SIZE);
    char hotel[HOTEL_SIZE + 1];
    char *end;
    unsigned long id;

    if (strcmp(data, BLANK_CARD) == 0)
        return NOT_GUEST;
    if (strncmp(data, GUEST_CARD, HOTEL_AT) != 0 || length <= LOCK_NO_AT || length > LOCK_NO_AT + LOCK_NO_SIZE)
        return NOT_CARD_DATA;
    memcpy(hotel, data + HOTEL_AT, HOTEL_SIZE);
    hotel[HOTEL_SIZE] = '\0';
    id = strtoul(hotel, &end, 16);
    if (end != hotel + HOTEL_SIZE)
        return NOT_CARD_DATA;
    if (id != (unsigned)dlsCoID)
        return NOT_THIS_HOTEL;
    return GUEST;
}

int GetGuestLockNoByCardDataStr(int dlsCoID, const unsigned char *cardHexStr, unsigned char *LockNo)
{
    const char *data = (const char *)cardHexStr;
    int kind = card_kind(dlsCoID, data);

    if (kind == GUEST)
        memcpy(LockNo, data + LOCK_NO_AT, strlen(data + LOCK_NO_AT));
    return kind;
}

int CardErase(int d12, int dlsCoID, const unsigned char *cardHexStr)
{
    int kind;

    if (!encoder_open)
        return NOT_OPEN;
    kind = card_kind(dlsCoID, (const char *)cardHexStr);
    if (kind == NOT_CARD_DATA)
        return INVALID_DATA;
    if (kind == NOT_THIS_HOTEL)
        return OTHER_HOTEL;
    strcpy(card, BLANK_CARD);
    return OK;
}
