/*
 * Stand-in for the native store/ads/analytics SDK "obrario" (libobrario.so), the library that the
 * C# binding in 002_obrario/src calls through DllImport(SdkLibrary.LibraryName).
 *
 * It does the plain local part of the SDK's work and has no store, ad network or server behind it:
 * - Billing answers as for a player who has paid nothing: the full game is not unlocked, there is
 *   no subscription, the free-level count is 10, the paywall opens and closes cancelled, a purchase
 *   request fails, a restore finds no product and completes. No setting or environment variable
 *   changes this; only the standin_test_* calls below (which only tests make) record purchases.
 * - Ads: the consent flow completes at once, initialize marks the SDK ready and calls back, the
 *   config JSON decides whether ads are enabled and may play with no fill; no ad ever fills unless
 *   a test makes one available, and a shown ad reports its end only when the test finishes it.
 * - Promotions show nothing (enforce returns 0), each request is recorded.
 * - Analytics: each tracked event is recorded and printed on stdout, one line.
 * - Logging: messages at or below the set level go to the managed listener; with no listener, or
 *   when the listener answers true, they are printed on stdout.
 *
 * Calling conventions (x86-64 SysV): a managed bool without MarshalAs is a 4-byte BOOL; strings
 * are UTF-8; strings returned to managed code are malloc'd, because the marshaller frees them.
 * Nothing here holds a lock while calling back, so callbacks may call in again.
 */
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef int32_t BOOL32;

/* ---------------------------------------------------------------- shared types and state */

/* ErrorCode (002_obrario/src/Types.cs) */
enum
{
    kNotDefine = -1,
    kNoError = 0,
    kUninitialized,
    kTargetNotReachable,
    kCannotStartDownload,
    kAliasAlreadyExists,
    kDownloadActive,
    kIdDoesNotExist,
    kFullGameUnlocked,
    kNoAvailableProduct,
    kAlreadyDisplayed
};

/* LogLevel (Types.cs) */
enum
{
    kLogLevelNone = 0,
    kLogLevelFatal,
    kLogLevelError,
    kLogLevelWarn,
    kLogLevelInfo,
    kLogLevelDebug,
    kLogLevelAll
};

/* InAppPurchaseEvent.EventType (002_obrario/src/InAppPurchaseEvent.cs) */
enum
{
    PurchaseStarted = 0,
    PurchaseSucceeded = 1,
    PurchaseFailed = 2,
    PurchaseProductRestored = 3,
    PurchaseRestoreCompleted = 4,
    PurchaseRestoreFailed = 5
};

/* AdResult (Ads.cs); Fallback (9) and NoConfig (10) are the game's own and never returned here. */
enum
{
    AdPresented = 0,
    NotLoadedYet = 1,
    NoFill = 2,
    NetWorkError = 3,
    NotInitialized = 4,
    AdsDisabled = 5,
    CapReached = 6,
    AdPlacementUnavailable = 7,
    UnknownError = 8
};

/* A name/value pair: CPayWallParam of Vending.cs and CParam of SdkLibrary.cs. */
typedef struct
{
    const char* name;
    const char* value;
} ObrParam;

#define FREE_LEVELS 10
#define FULL_GAME_PRODUCT "full_game"

static int32_t log_level = kLogLevelNone;

static void sdk_log(int32_t level, const char* tag, const char* fmt, ...)
    __attribute__((format(printf, 3, 4)));

/* ---------------------------------------------------------------- recorded lists */

typedef struct
{
    char** items;
    int32_t count;
    int32_t capacity;
} StringList;

static StringList events;     /* analytics events, "name k=v k=v" */
static StringList promotions; /* promotion requests, same form */

static void list_add(StringList* list, char* item)
{
    if (list->count == list->capacity)
    {
        list->capacity = list->capacity ? list->capacity * 2 : 16;
        list->items = realloc(list->items, sizeof(char*) * (size_t)list->capacity);
    }
    list->items[list->count++] = item;
}

static void list_clear(StringList* list)
{
    for (int32_t i = 0; i < list->count; ++i)
    {
        free(list->items[i]);
    }
    list->count = 0;
}

/* "name k1=v1 k2=v2", malloc'd */
static char* format_record(const char* name, const ObrParam* params, int32_t numParams)
{
    size_t size = strlen(name ? name : "") + 1;
    for (int32_t i = 0; i < numParams; ++i)
    {
        size += strlen(params[i].name ? params[i].name : "") + strlen(params[i].value ? params[i].value : "") + 2;
    }

    char* text = malloc(size);
    strcpy(text, name ? name : "");
    for (int32_t i = 0; i < numParams; ++i)
    {
        strcat(text, " ");
        strcat(text, params[i].name ? params[i].name : "");
        strcat(text, "=");
        strcat(text, params[i].value ? params[i].value : "");
    }
    return text;
}

static char* copy_or_empty(const char* text)
{
    return strdup(text ? text : "");
}

static void print_line(const char* prefix, const char* text)
{
    /* Flushed at once, so the line keeps its place among the managed side's console output. */
    printf("%s%s\n", prefix, text);
    fflush(stdout);
}

/* ---------------------------------------------------------------- PellaNoSdk.cs */

typedef uint8_t (*LoggerFn)(int32_t logLevel, const char* tag, const char* msg);
typedef void (*GlobalIdFn)(const char* globalId, void* param);

static LoggerFn logger;
static GlobalIdFn global_id_listener;
static void* global_id_param;
static int sdk_started;

/* The SDK's id of this installation: there is no server to issue one, so the stand-in makes a
   random one when the SDK first starts. */
static char global_id[33];

static void sdk_log(int32_t level, const char* tag, const char* fmt, ...)
{
    if (level > log_level || level == kLogLevelNone)
    {
        return;
    }

    char msg[512];
    va_list args;
    va_start(args, fmt);
    vsnprintf(msg, sizeof msg, fmt, args);
    va_end(args);

    /* The listener's answer (the low byte of a 4-byte BOOL) asks for the native print as well. */
    if (logger == NULL || logger(level, tag, msg))
    {
        printf("[obrario %s] %s\n", tag, msg);
        fflush(stdout);
    }
}

void PellaNoSdk_setLogLevel(int32_t logLevel, LoggerFn listener)
{
    log_level = logLevel;
    logger = listener;
    sdk_log(kLogLevelInfo, "PellaNoSdk", "log level %d", logLevel);
}

/* enableDebugMode: everything up to debug messages is reported. */
void PellaNoSdk_enableLogLevel(void)
{
    log_level = kLogLevelDebug;
    sdk_log(kLogLevelInfo, "PellaNoSdk", "debug mode enabled");
}

static void send_global_id(void)
{
    if (sdk_started && global_id_listener != NULL)
    {
        global_id_listener(global_id, global_id_param);
    }
}

void PellaNoSdk_setGlobalIdListener(GlobalIdFn listener, void* param)
{
    global_id_listener = listener;
    global_id_param = param;
    /* An id known already is sent at once; otherwise when the SDK starts. */
    send_global_id();
}

static void start_sdk(void)
{
    if (!sdk_started)
    {
        sdk_started = 1;
        if (global_id[0] == 0)
        {
            FILE* random = fopen("/dev/urandom", "rb");
            unsigned char bytes[16] = { 0 };
            fread(bytes, 1, sizeof bytes, random);
            fclose(random);
            for (int i = 0; i < 16; i++)
            {
                sprintf(global_id + 2 * i, "%02x", bytes[i]);
            }
        }
        send_global_id();
    }
}

char* Types_toHumanReadable(int32_t errorCode)
{
    const char* text;
    switch (errorCode)
    {
        case kNotDefine: text = "Error not defined"; break;
        case kNoError: text = "No error"; break;
        case kUninitialized: text = "SDK is not initialized"; break;
        case kTargetNotReachable: text = "Target is not reachable"; break;
        case kCannotStartDownload: text = "Cannot start download"; break;
        case kAliasAlreadyExists: text = "Alias already exists"; break;
        case kDownloadActive: text = "Download is active"; break;
        case kIdDoesNotExist: text = "Id does not exist"; break;
        case kFullGameUnlocked: text = "Full game is unlocked"; break;
        case kNoAvailableProduct: text = "No available product"; break;
        case kAlreadyDisplayed: text = "Already displayed"; break;
        default:
        {
            char unknown[48];
            snprintf(unknown, sizeof unknown, "Unknown error %d", errorCode);
            return strdup(unknown);
        }
    }
    return strdup(text);
}

/* ---------------------------------------------------------------- Vending.cs */

/* InAppPurchaseProduct of Vending.cs: Pack = 1, 58 bytes. */
#pragma pack(push, 1)
typedef struct
{
    const char* id;
    const char* title;
    const char* description;
    double price;
    const char* localizedPrice;
    const char* currencySymbol;
    const char* currencyCode;
    uint8_t isPurchased;
    uint8_t isSubscription;
} InAppPurchaseProduct;
#pragma pack(pop)

typedef struct
{
    int32_t type;
} InAppPurchaseEvent;

typedef void (*IapEventFn)(const InAppPurchaseEvent* evt, void* param);
typedef void (*PromotedPaymentFn)(void* payment, void* param);
typedef void (*PayWallClosedFn)(BOOL32 cancelled, void* param);
typedef void (*ProductsFn)(const InAppPurchaseProduct* records, uint32_t size, BOOL32 result, void* param);

/* The store's catalogue: the one product that the game sells. */
static const struct
{
    const char* id;
    const char* title;
    const char* description;
    double price;
    const char* localizedPrice;
    const char* currencySymbol;
    const char* currencyCode;
    uint8_t isSubscription;
} catalogue[] = {
    {FULL_GAME_PRODUCT, "Full game", "Unlocks every level", 4.99, "$4.99", "$", "USD", 0},
};
#define CATALOGUE_SIZE ((int)(sizeof catalogue / sizeof catalogue[0]))

static int owned[CATALOGUE_SIZE];
static int buy_in_next_paywall = -1; /* catalogue index a test buys in the next paywall, or -1 */
static int paywall_open;

static IapEventFn iap_handler;
static void* iap_param;
static PromotedPaymentFn promoted_handler;
static void* promoted_param;

static int product_index(const char* productId)
{
    for (int i = 0; productId != NULL && i < CATALOGUE_SIZE; ++i)
    {
        if (strcmp(catalogue[i].id, productId) == 0)
        {
            return i;
        }
    }
    return -1;
}

static void send_iap_event(int32_t type)
{
    sdk_log(kLogLevelDebug, "Vending", "purchase event %d", type);
    if (iap_handler != NULL)
    {
        InAppPurchaseEvent evt = {type};
        iap_handler(&evt, iap_param);
    }
}

static void v_initialize(void)
{
    start_sdk();
    sdk_log(kLogLevelInfo, "Vending", "initialized");
}

static void v_setInAppPurchaseEventHandler(IapEventFn handler, void* param)
{
    iap_handler = handler;
    iap_param = param;
}

static void v_setPromotingInAppPurchaseHandler(PromotedPaymentFn handler, void* param)
{
    /* Kept; no promoted purchase ever arrives here. */
    promoted_handler = handler;
    promoted_param = param;
}

static BOOL32 v_continuePromotedInAppPurchaseTransaction(void* payment)
{
    (void)payment;
    return 0;
}

static BOOL32 v_isFullGameUnlocked(void)
{
    return owned[product_index(FULL_GAME_PRODUCT)];
}

static BOOL32 v_isUserSubscribed(void)
{
    return 0;
}

static int32_t v_getNumberOfFreeLevels(void)
{
    return FREE_LEVELS;
}

/* One PurchaseProductRestored per owned product, then PurchaseRestoreCompleted. */
static void v_restorePurchases(void)
{
    sdk_log(kLogLevelInfo, "Vending", "restore purchases");
    for (int i = 0; i < CATALOGUE_SIZE; ++i)
    {
        if (owned[i])
        {
            send_iap_event(PurchaseProductRestored);
        }
    }
    send_iap_event(PurchaseRestoreCompleted);
}

/*
 * The paywall opens and the player closes it: cancelled, unless a test bought in it
 * (standin_test_buy_in_next_paywall). The purchase is recorded before the close callback, which
 * may ask isFullGameUnlocked again. Not shown when the game is unlocked or a paywall is open.
 */
static BOOL32 v_showPayWall(const ObrParam* extra, int32_t num, PayWallClosedFn closed, void* param, int32_t* errorCode)
{
    (void)extra;
    (void)num;
    if (v_isFullGameUnlocked())
    {
        *errorCode = kFullGameUnlocked;
        return 0;
    }
    if (paywall_open)
    {
        *errorCode = kAlreadyDisplayed;
        return 0;
    }

    *errorCode = kNoError;
    paywall_open = 1;
    sdk_log(kLogLevelInfo, "Vending", "paywall shown");

    int cancelled = 1;
    if (buy_in_next_paywall >= 0)
    {
        int bought = buy_in_next_paywall;
        buy_in_next_paywall = -1;
        send_iap_event(PurchaseStarted);
        owned[bought] = 1;
        send_iap_event(PurchaseSucceeded);
        cancelled = 0;
    }

    paywall_open = 0;
    sdk_log(kLogLevelInfo, "Vending", "paywall closed, cancelled=%d", cancelled);
    if (closed != NULL)
    {
        closed(cancelled, param);
    }
    return 1;
}

/* No earlier purchase is known to this stand-in's store, so nothing is recorded. */
static BOOL32 v_setAppPurchasedPreviously(const char* productId)
{
    sdk_log(kLogLevelInfo, "Vending", "no earlier purchase of %s is known", productId ? productId : "(null)");
    return 0;
}

static BOOL32 v_getInAppPurchaseProducts(ProductsFn callback, void* param, int32_t* errorCode)
{
    InAppPurchaseProduct records[CATALOGUE_SIZE];
    for (int i = 0; i < CATALOGUE_SIZE; ++i)
    {
        records[i].id = catalogue[i].id;
        records[i].title = catalogue[i].title;
        records[i].description = catalogue[i].description;
        records[i].price = catalogue[i].price;
        records[i].localizedPrice = catalogue[i].localizedPrice;
        records[i].currencySymbol = catalogue[i].currencySymbol;
        records[i].currencyCode = catalogue[i].currencyCode;
        records[i].isPurchased = (uint8_t)owned[i];
        records[i].isSubscription = catalogue[i].isSubscription;
    }

    *errorCode = kNoError;
    if (callback != NULL)
    {
        callback(records, CATALOGUE_SIZE, 1, param);
    }
    return 1;
}

/* The request starts and fails: this stand-in has no store to pay in. */
static BOOL32 v_startPurchaseRequest(const char* productId)
{
    sdk_log(kLogLevelInfo, "Vending", "purchase request %s fails", productId ? productId : "(null)");
    send_iap_event(PurchaseStarted);
    send_iap_event(PurchaseFailed);
    return 1;
}

/* CVendingFuncs of Vending.cs: twelve pointers in this order. */
static const struct
{
    void (*initialize)(void);
    void (*setInAppPurchaseEventHandler)(IapEventFn, void*);
    void (*setPromotingInAppPurchaseHandler)(PromotedPaymentFn, void*);
    BOOL32 (*continuePromotedInAppPurchaseTransaction)(void*);
    BOOL32 (*isFullGameUnlocked)(void);
    BOOL32 (*isUserSubscribed)(void);
    int32_t (*getNumberOfFreeLevels)(void);
    void (*restorePurchases)(void);
    BOOL32 (*showPayWall)(const ObrParam*, int32_t, PayWallClosedFn, void*, int32_t*);
    BOOL32 (*setAppPurchasedPreviously)(const char*);
    BOOL32 (*getInAppPurchaseProducts)(ProductsFn, void*, int32_t*);
    BOOL32 (*startPurchaseRequest)(const char*);
} vending_functions = {
    v_initialize,
    v_setInAppPurchaseEventHandler,
    v_setPromotingInAppPurchaseHandler,
    v_continuePromotedInAppPurchaseTransaction,
    v_isFullGameUnlocked,
    v_isUserSubscribed,
    v_getNumberOfFreeLevels,
    v_restorePurchases,
    v_showPayWall,
    v_setAppPurchasedPreviously,
    v_getInAppPurchaseProducts,
    v_startPurchaseRequest,
};

const void* Vending_Functions(void)
{
    return &vending_functions;
}

/* ---------------------------------------------------------------- AppEventTracker.cs */

void AppEventTracker_initialize(void)
{
    start_sdk();
    sdk_log(kLogLevelInfo, "AppEventTracker", "initialized");
}

void AppEventTracker_trackEvent(const char* name, const ObrParam* params, int32_t numParams)
{
    char* record = format_record(name, params, numParams);
    list_add(&events, record);
    print_line("[obrario event] ", record);
}

/* ---------------------------------------------------------------- Promotion.cs */

typedef void (*DoneFn)(void* param);

void Promotion_initialize(void)
{
    start_sdk();
    sdk_log(kLogLevelInfo, "Promotion", "initialized");
}

/* No promotion is ever shown: returns 0 and never calls onClosed. */
BOOL32 Promotion_enforce(const char* eventName, const ObrParam* params, int32_t numParams,
                         DoneFn onClosed, void* param, int32_t* errorCode)
{
    (void)onClosed;
    (void)param;
    list_add(&promotions, format_record(eventName, params, numParams));
    sdk_log(kLogLevelDebug, "Promotion", "%s: nothing to show", eventName ? eventName : "(null)");
    *errorCode = kNoError;
    return 0;
}

/* ---------------------------------------------------------------- AdManager.cs */

typedef void (*AdFn)(int32_t adPresentationState, void* param);

static int consent_given;
static int ads_initialized;
static int ads_enabled;
static int play_with_no_fill;
static int32_t ads_to_fill; /* ads that tests made available */
static AdFn pending_ad;
static void* pending_ad_param;

/* The value of "key": true/false in the JSON text, 0 when the key is absent. */
static int json_bool(const char* json, const char* key)
{
    char quoted[64];
    snprintf(quoted, sizeof quoted, "\"%s\"", key);
    const char* at = json ? strstr(json, quoted) : NULL;
    if (at == NULL)
    {
        return 0;
    }
    at += strlen(quoted);
    while (*at == ' ' || *at == '\t' || *at == '\r' || *at == '\n' || *at == ':')
    {
        ++at;
    }
    return strncmp(at, "true", 4) == 0;
}

BOOL32 AdManager_getAdsEnabled(void)
{
    return ads_enabled;
}

/* Consent is asked and given at once; works before any initialize. */
void AdManager_startConsentFlow(DoneFn onFinished, void* param)
{
    consent_given = 1;
    sdk_log(kLogLevelInfo, "AdManager", "consent flow finished");
    if (onFinished != NULL)
    {
        onFinished(param);
    }
}

void AdManager_setDefaultConfigFromJson(const char* json)
{
    ads_enabled = json_bool(json, "ads_enabled");
    play_with_no_fill = json_bool(json, "can_play_with_no_fill");
    sdk_log(kLogLevelInfo, "AdManager", "config: ads_enabled=%d can_play_with_no_fill=%d", ads_enabled, play_with_no_fill);
}

void AdManager_initialize(DoneFn onInitialized, void* param, const char* admobAppId)
{
    ads_initialized = 1;
    sdk_log(kLogLevelInfo, "AdManager", "initialized, app id \"%s\"", admobAppId ? admobAppId : "");
    if (onInitialized != NULL)
    {
        onInitialized(param);
    }
}

BOOL32 AdManager_isInitialized(void)
{
    return ads_initialized;
}

BOOL32 AdManager_canPlayWithNoFill(void)
{
    return play_with_no_fill;
}

/* An ad is shown only when one has filled; its end is reported later, never inside this call. */
static int32_t show_ad(const char* kind, const ObrParam* params, int32_t numParams, AdFn callback, void* param)
{
    char* record = format_record(kind, params, numParams);
    int32_t result;
    if (!ads_initialized)
    {
        result = NotInitialized;
    }
    else if (!ads_enabled)
    {
        result = AdsDisabled;
    }
    else if (pending_ad != NULL)
    {
        result = AdPlacementUnavailable;
    }
    else if (ads_to_fill == 0)
    {
        result = NoFill;
    }
    else
    {
        --ads_to_fill;
        pending_ad = callback;
        pending_ad_param = param;
        result = AdPresented;
    }
    sdk_log(kLogLevelInfo, "AdManager", "%s: result %d", record, result);
    free(record);
    return result;
}

int32_t AdManager_showInterstitial(const ObrParam* params, int32_t numParams, AdFn callback, void* param)
{
    return show_ad("interstitial", params, numParams, callback, param);
}

int32_t AdManager_showRewardedVideo(const ObrParam* params, int32_t numParams, AdFn callback, void* param)
{
    return show_ad("rewarded_video", params, numParams, callback, param);
}

/* ---------------------------------------------------------------- test-only calls
 * Nothing in the game or the binding calls these; tests reach them with their own DllImport. */

/* Records a purchase of productId made earlier (for example on another device). 0 if unknown. */
BOOL32 standin_test_record_purchase(const char* productId)
{
    int i = product_index(productId);
    if (i < 0)
    {
        return 0;
    }
    owned[i] = 1;
    return 1;
}

/* The player buys productId in the next paywall, which then closes as bought. 0 if unknown. */
BOOL32 standin_test_buy_in_next_paywall(const char* productId)
{
    int i = product_index(productId);
    if (i < 0)
    {
        return 0;
    }
    buy_in_next_paywall = i;
    return 1;
}

/* One more ad fills: the next show call presents it. */
void standin_test_make_ad_available(void)
{
    ++ads_to_fill;
}

/* The presented ad ends with the given AdPresentationState (0 dismissed, 1 rewarded).
   Returns 0 when no ad is being shown. */
BOOL32 standin_test_finish_ad(int32_t adPresentationState)
{
    AdFn callback = pending_ad;
    void* param = pending_ad_param;
    if (callback == NULL)
    {
        return 0;
    }
    pending_ad = NULL;
    pending_ad_param = NULL;
    callback(adPresentationState, param);
    return 1;
}

int32_t standin_test_event_count(void)
{
    return events.count;
}

/* Event i as "name k=v k=v" (malloc'd), or NULL. */
char* standin_test_event_at(int32_t i)
{
    return i >= 0 && i < events.count ? copy_or_empty(events.items[i]) : NULL;
}

char* standin_test_last_event(void)
{
    return standin_test_event_at(events.count - 1);
}

int32_t standin_test_promotion_count(void)
{
    return promotions.count;
}

/* Promotion request i as "name k=v k=v" (malloc'd), or NULL. */
char* standin_test_promotion_at(int32_t i)
{
    return i >= 0 && i < promotions.count ? copy_or_empty(promotions.items[i]) : NULL;
}

BOOL32 standin_test_consent_given(void)
{
    return consent_given;
}

/* Back to a fresh install: nothing owned, no ads, nothing recorded, nothing started or set. */
void standin_test_reset(void)
{
    memset(owned, 0, sizeof owned);
    buy_in_next_paywall = -1;
    paywall_open = 0;
    list_clear(&events);
    list_clear(&promotions);
    consent_given = 0;
    ads_initialized = 0;
    ads_enabled = 0;
    play_with_no_fill = 0;
    ads_to_fill = 0;
    pending_ad = NULL;
    pending_ad_param = NULL;
    sdk_started = 0;
    log_level = kLogLevelNone;
    logger = NULL;
    global_id_listener = NULL;
    global_id_param = NULL;
    global_id[0] = 0;
    iap_handler = NULL;
    iap_param = NULL;
    promoted_handler = NULL;
    promoted_param = NULL;
}
