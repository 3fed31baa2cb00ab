/* Part of the stand-in for the platform: the gateway client library GWClient.dll that parts 029 and
 * 153 call, for Mono on Linux. It offers one communication driver, whose gateway runs on this machine
 * (the driver parameter "Address" must name this machine), and behind that gateway one plain stand-in
 * device kept in memory, which the address resolution and the network scan find. Operations complete
 * within their Begin call: connecting answers at once, a resolution calls its node callback for each
 * node found and then the completion callback. Mapped by the <dllmap> in the .dll.config of 029 and 153.
 *
 * The stand-in device answers the requests that the online manager (153) sends through a channel: a
 * header (protocol id, header length, command group, command, session id, content length) and tags
 * (id and length as multi-byte numbers, 7 bits a byte; ids with bit 0x80 hold other tags). The device
 * reports the byte order "big endian": 153 then writes the numbers of the request header low byte
 * first and those in the tags high byte first, and reads every number of a reply low byte first. Its state is kept in memory: the device login, the applications with their
 * state, their data areas (values, written, forced and read by area and offset), their breakpoints and
 * the trace packets recording their variables. Addressed as version 3.5.4.0 of the test PLC, the device
 * monitors by byte code (monitoring 2: read, write and force) and keeps a condition (byte code) with a breakpoint, where
 * it halts only while the condition is true. Each request is answered by a handler of the table `s_handlers`
 * at the end; a request without one gets the "service not supported" tag. */
#include <arpa/inet.h>
#include <ifaddrs.h>
#include <netdb.h>
#include <netinet/in.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <time.h>
#include <uchar.h>
#include <unistd.h>

/* The result codes that the callers tell apart. */
enum
{
    ERR_OK = 0,
    ERR_PARAMETER = 2,
    ERR_NOT_INITIALIZED = 3,
    ERR_TIMEOUT = 5,
    ERR_PENDING = 10,
    ERR_INVALID_HANDLE = 20,
    ERR_CHC_INVALID = 417,
    ERR_NET_NO_ROUTE = 259,
    ERR_GW_INVALID_CONN = 456,
    ERR_ALREADY_INITIALIZED = 6178
};

/* The parameter types, numbered as the platform's ParamType. */
enum { PARAM_ANSI_STRING = 7 };

typedef struct
{
    uint32_t Data1;
    uint16_t Data2, Data3;
    uint8_t Data4[8];
} GUID;

typedef struct
{
    char16_t name[20];
    uint32_t dwParamId;
    uint32_t dwType;
    const void *pDefaultValue;
} PARAMETERDEFINITION;

typedef struct
{
    int32_t nNumParams;
    const PARAMETERDEFINITION *pParams;
} PARAMDEFLIST;

typedef struct
{
    uint32_t dwParamId;
    uint32_t dwType;
    const void *pValue;
} PARAMETER;

typedef struct ASYNCRESULT
{
    void *pUser;
    void (*pfCallback)(struct ASYNCRESULT *pAsyncRes);
    uint32_t ulEvent;
    uint32_t ulRequestId;
} ASYNCRESULT;

/* A node address: usLength 16-bit components, each as two bytes, high byte first. */
typedef struct
{
    const uint8_t *address;
    uint16_t usLength;
} NODEADDR;

typedef void (*ENUMCOMMDRIVERSCALLBACK)(uint32_t hDriver, const GUID *pGuid, const char16_t *pstName,
                                        const PARAMDEFLIST *pParams, uint8_t bLast, int32_t nMinPingInterval);

typedef void (*NODEINFOCALLBACK2)(uint32_t dwUser, NODEADDR addrTo, NODEADDR addrParent, int32_t nMaxChannels,
                                  uint32_t dwTargetType, uint32_t dwTargetId, uint32_t dwTargetVersion,
                                  const char16_t *pstNodeName, const char16_t *pstDeviceName, const char16_t *pstVendorName);

/* The driver: TCP/IP to the gateway; its one parameter is the gateway's address, "localhost" by default. */
#define DRIVER_HANDLE 1u
static const GUID DRIVER_GUID = { 0x1A8061B1, 0xCBEF, 0x4374, { 0x91, 0x0E, 0x34, 0x75, 0x8A, 0x8B, 0x91, 0x4C } };
static const char DEFAULT_ADDRESS[] = "localhost";
static const PARAMETERDEFINITION DRIVER_PARAMS[] = { { u"Address", 0, PARAM_ANSI_STRING, DEFAULT_ADDRESS } };

/* The stand-in device behind the gateway: a PLC (device type 4096) at the address 0001, named after
 * this machine. */
static struct
{
    uint8_t address[2];
    uint32_t type, id, version;
    int32_t max_channels;
    char16_t node_name[64];
} s_device = { { 0x00, 0x01 }, 4096, 0x10000001, 0x01000000, 4, { 0 } };

static const char16_t DEVICE_NAME[] = u"Stand-in PLC";
static const char16_t VENDOR_NAME[] = u"";

#define MAX_GATEWAYS 16
static int s_initialized;
static int s_connected[MAX_GATEWAYS];

/* The results of the finished resolutions, by request id, until their End call takes them. */
#define MAX_REQUESTS 64
static uint32_t s_next_request = 1;
static struct { uint32_t id; int result; } s_results[MAX_REQUESTS];

void GetInterfaceVersion(uint16_t *pwMajor, uint16_t *pwMinor)
{
    *pwMajor = 1;
    *pwMinor = 8;
}

void EnumCommDrivers(ENUMCOMMDRIVERSCALLBACK pfCallback)
{
    PARAMDEFLIST params = { (int32_t)(sizeof DRIVER_PARAMS / sizeof DRIVER_PARAMS[0]), DRIVER_PARAMS };
    /* A ping interval above 0: the simple communication page of part 130 sees a gateway online only by pinging it. */
    pfCallback(DRIVER_HANDLE, &DRIVER_GUID, u"TCP/IP", &params, 1, 1);
}

int MainClientInit(void)
{
    if (s_initialized)
        return ERR_ALREADY_INITIALIZED;
    char host[64] = "";
    gethostname(host, sizeof host - 1);
    for (size_t i = 0; host[i] && i < 63; i++)
        s_device.node_name[i] = (unsigned char)host[i];
    s_initialized = 1;
    return ERR_OK;
}

int MainClientExit(void)
{
    memset(s_connected, 0, sizeof s_connected);
    s_initialized = 0;
    return ERR_OK;
}

static int same_address(const struct sockaddr *a, const struct sockaddr *b)
{
    if (a->sa_family != b->sa_family)
        return 0;
    if (a->sa_family == AF_INET)
        return ((const struct sockaddr_in *)a)->sin_addr.s_addr == ((const struct sockaddr_in *)b)->sin_addr.s_addr;
    if (a->sa_family == AF_INET6)
        return !memcmp(&((const struct sockaddr_in6 *)a)->sin6_addr, &((const struct sockaddr_in6 *)b)->sin6_addr, sizeof(struct in6_addr));
    return 0;
}

/* Whether the host name or address names this machine: one of its addresses is a loopback address or
 * an address of one of this machine's network interfaces. */
static int is_this_machine(const char *host)
{
    struct addrinfo hints, *found = NULL;
    memset(&hints, 0, sizeof hints);
    hints.ai_family = AF_UNSPEC;
    if (getaddrinfo(host, NULL, &hints, &found) != 0)
        return 0;
    struct ifaddrs *interfaces = NULL;
    getifaddrs(&interfaces);
    int local = 0;
    for (struct addrinfo *ai = found; ai && !local; ai = ai->ai_next)
    {
        if (ai->ai_family == AF_INET)
            local = (ntohl(((struct sockaddr_in *)ai->ai_addr)->sin_addr.s_addr) >> 24) == 127;
        else if (ai->ai_family == AF_INET6)
            local = IN6_IS_ADDR_LOOPBACK(&((struct sockaddr_in6 *)ai->ai_addr)->sin6_addr);
        for (struct ifaddrs *it = interfaces; it && !local; it = it->ifa_next)
            local = it->ifa_addr && same_address(it->ifa_addr, ai->ai_addr);
    }
    freeifaddrs(interfaces);
    freeaddrinfo(found);
    return local;
}

/* Connects at once: the handle of the new connection, where the address parameter names this machine. */
int BeginConnectToGateway(uint32_t hDriver, int32_t nNumParams, const PARAMETER *pParams, uint32_t *phGateway, ASYNCRESULT *pAsyncRes)
{
    (void)pAsyncRes;
    if (!s_initialized)
        return ERR_NOT_INITIALIZED;
    if (hDriver != DRIVER_HANDLE)
        return ERR_INVALID_HANDLE;
    const char *address = NULL;
    for (int i = 0; i < nNumParams; i++)
        if (pParams[i].dwParamId == 0 && pParams[i].dwType == PARAM_ANSI_STRING)
            address = pParams[i].pValue;
    if (!address)
        return ERR_PARAMETER;
    if (!is_this_machine(address))
        return ERR_NET_NO_ROUTE;
    for (uint32_t h = 0; h < MAX_GATEWAYS; h++)
        if (!s_connected[h])
        {
            s_connected[h] = 1;
            *phGateway = h + 1;
            return ERR_OK;
        }
    return ERR_GW_INVALID_CONN;
}

/* Connections complete within BeginConnectToGateway; nothing is left pending. */
int EndConnectToGateway(ASYNCRESULT *pAsyncResult, uint32_t *phGateway)
{
    (void)pAsyncResult;
    (void)phGateway;
    return ERR_INVALID_HANDLE;
}

static int is_connected(uint32_t hGateway)
{
    return hGateway >= 1 && hGateway <= MAX_GATEWAYS && s_connected[hGateway - 1];
}

int DisconnectFromGateway(uint32_t hGateway)
{
    if (!is_connected(hGateway))
        return ERR_GW_INVALID_CONN;
    s_connected[hGateway - 1] = 0;
    return ERR_OK;
}

/* Reports the stand-in device where it matches the address searched (all addresses where there is
 * none), then completes the request: its result is OK where the device answered, else a timeout. */
static int resolve(uint32_t hGateway, const uint8_t *address, int length, uint32_t dwUser, NODEINFOCALLBACK2 pfCallback, ASYNCRESULT *pAsyncRes)
{
    if (!s_initialized)
        return ERR_NOT_INITIALIZED;
    if (!is_connected(hGateway))
        return ERR_GW_INVALID_CONN;
    uint32_t id = s_next_request++;
    pAsyncRes->ulRequestId = id;
    int found = !address || (length == sizeof s_device.address && !memcmp(address, s_device.address, length));
    if (found)
    {
        NODEADDR to = { s_device.address, sizeof s_device.address / 2 }, parent = { NULL, 0 };
        pfCallback(dwUser, to, parent, s_device.max_channels, s_device.type, s_device.id, s_device.version,
                   s_device.node_name, DEVICE_NAME, VENDOR_NAME);
    }
    s_results[id % MAX_REQUESTS].id = id;
    s_results[id % MAX_REQUESTS].result = found ? ERR_OK : ERR_TIMEOUT;
    if (pAsyncRes->pfCallback)
        pAsyncRes->pfCallback(pAsyncRes);
    return ERR_PENDING;
}

/* The result of a finished resolution, once. */
static int end_resolve(const ASYNCRESULT *pAsyncResult)
{
    int slot = pAsyncResult->ulRequestId % MAX_REQUESTS;
    if (pAsyncResult->ulRequestId == 0 || s_results[slot].id != pAsyncResult->ulRequestId)
        return ERR_INVALID_HANDLE;
    s_results[slot].id = 0;
    return s_results[slot].result;
}

int BeginIncrementalResolveAllNodes2(uint32_t hGateway, uint32_t dwUser, NODEINFOCALLBACK2 pfCallback2, ASYNCRESULT *pAsyncRes)
{
    return resolve(hGateway, NULL, 0, dwUser, pfCallback2, pAsyncRes);
}

int EndIncrementalResolveAllNodes(ASYNCRESULT *pAsyncResult)
{
    return end_resolve(pAsyncResult);
}

int BeginResolveAddress(uint8_t byAddrComponentLength, const uint8_t *byAddress, uint32_t hGateway, uint32_t dwUser, NODEINFOCALLBACK2 pfCallback, ASYNCRESULT *pAsyncRes)
{
    if (!byAddress)
        return ERR_PARAMETER;
    return resolve(hGateway, byAddress, byAddrComponentLength, dwUser, pfCallback, pAsyncRes);
}

int EndResolveAddress(ASYNCRESULT *pAsyncResult)
{
    return end_resolve(pAsyncResult);
}

int BeginResolveBlockDriverAddress(uint8_t byBlkDrvType, uint8_t byBlkDrvFlags, uint8_t byAddrBitLength, const uint8_t *byAddress, uint32_t hGateway, uint32_t dwUser, NODEINFOCALLBACK2 pfCallback, ASYNCRESULT *pAsyncRes)
{
    (void)byBlkDrvType;
    (void)byBlkDrvFlags;
    return resolve(hGateway, byAddrBitLength ? byAddress : NULL, (byAddrBitLength + 7) / 8, dwUser, pfCallback, pAsyncRes);
}

int EndResolveBlockDriverAddress(ASYNCRESULT *pAsyncResult)
{
    return end_resolve(pAsyncResult);
}

/* ---- Channels: one a gateway connection at a time per slot; the device has s_device.max_channels. */

typedef struct
{
    int32_t nAddressType, nAddressOffset, nLength;
    const uint8_t *pAddress;
} PEERADDR;

typedef struct
{
    uint32_t dwCommBufferSize;
    char stChannelName[20];
} CHANNELQOS;

typedef struct
{
    uint8_t *data;
    uint32_t nCount;
} PDU;

#define COMM_BUFFER_SIZE 65536u
/* Byte order 2: 029 takes it as big endian, for which 153 swaps no bytes: the numbers arrive low byte first. */
#define BYTE_ORDER_REPORTED 2
static int s_channel_open[16];

int BeginOpenChannel2(uint32_t hGateway, PEERADDR addrTo, CHANNELQOS qosChannel, uint32_t *phChannel, uint32_t *pdwCommBufferSize, uint8_t *pbyTargetByteOrder, ASYNCRESULT *pAsyncRes)
{
    (void)pAsyncRes;
    if (!is_connected(hGateway))
        return ERR_GW_INVALID_CONN;
    if (addrTo.nLength * 2 != (int)sizeof s_device.address || memcmp(addrTo.pAddress, s_device.address, sizeof s_device.address))
        return ERR_NET_NO_ROUTE;
    for (int i = 0; i < s_device.max_channels; i++)
        if (!s_channel_open[i])
        {
            s_channel_open[i] = 1;
            *phChannel = (uint32_t)i + 1;
            *pdwCommBufferSize = qosChannel.dwCommBufferSize < COMM_BUFFER_SIZE ? qosChannel.dwCommBufferSize : COMM_BUFFER_SIZE;
            *pbyTargetByteOrder = BYTE_ORDER_REPORTED;
            return ERR_OK;
        }
    return 391; /* no more channels */
}

/* Channels open within BeginOpenChannel2; nothing is left pending. */
int EndOpenChannel(ASYNCRESULT *pAsyncRes, uint32_t *phChannel, uint32_t *pdwCommBufferSize, uint8_t *pbyTargetByteOrder)
{
    (void)pAsyncRes;
    (void)phChannel;
    (void)pdwCommBufferSize;
    (void)pbyTargetByteOrder;
    return ERR_INVALID_HANDLE;
}

static int channel_valid(uint32_t hChannel)
{
    return hChannel >= 1 && hChannel <= (uint32_t)s_device.max_channels && s_channel_open[hChannel - 1];
}

int BeginCloseChannel(uint32_t hGateway, uint32_t hChannel, ASYNCRESULT *pAsyncRes)
{
    (void)hGateway;
    (void)pAsyncRes;
    if (!channel_valid(hChannel))
        return ERR_CHC_INVALID;
    s_channel_open[hChannel - 1] = 0;
    return ERR_TIMEOUT; /* any result but OK: the close is done (029 then waits for no callback) */
}

int EndCloseChannel(ASYNCRESULT *pAsyncRes)
{
    (void)pAsyncRes;
    return ERR_OK;
}

/* ---- The requests: reading a header and tags. */

typedef struct
{
    const uint8_t *p, *end;
} span;

static uint32_t get_mbui(span *s)
{
    uint32_t value = 0;
    for (int shift = 0; s->p < s->end; shift += 7) /* a length may take more bytes than its value needs */
    {
        uint8_t b = *s->p++;
        value |= shift < 32 ? (uint32_t)(b & 0x7F) << shift : 0;
        if (!(b & 0x80))
            break;
    }
    return value;
}

/* The next tag of the span: its id and its content; 0 at the end. */
static int next_tag(span *s, uint32_t *id, span *content)
{
    if (s->p >= s->end)
        return 0;
    *id = get_mbui(s);
    uint32_t length = get_mbui(s);
    if (length > (uint32_t)(s->end - s->p))
        length = (uint32_t)(s->end - s->p);
    content->p = s->p;
    content->end = s->p + length;
    s->p += length;
    return 1;
}

/* The content of the first tag of the id in the span (empty where there is none). */
static span find_tag(span s, uint32_t id)
{
    uint32_t found;
    span content;
    while (next_tag(&s, &found, &content))
        if (found == id)
            return content;
    content.p = content.end = NULL;
    return content;
}

/* A number of n bytes, low byte first (the header) or high byte first (the content of the tags). */
static uint32_t get_number(span *s, int n, int high_first)
{
    uint32_t v = 0;
    for (int i = 0; i < n && s->p < s->end; i++)
        v |= (uint32_t)*s->p++ << (8 * (high_first ? n - 1 - i : i));
    return v;
}

static uint32_t get_u32(span *s)
{
    return get_number(s, 4, 1);
}

/* A string of the span up to its first zero byte, at most size-1 bytes. */
static void get_string(span s, char *text, size_t size)
{
    size_t n = 0;
    while (s.p < s.end && *s.p && n + 1 < size)
        text[n++] = (char)*s.p++;
    text[n] = 0;
}

/* ---- The replies: tags written with a four-byte length, filled in when the tag ends. */

typedef struct
{
    uint8_t *buf;
    uint32_t cap, len;
} reply;

static void put(reply *r, const void *data, uint32_t n)
{
    if (r->len + n <= r->cap)
        memcpy(r->buf + r->len, data, n);
    r->len += n;
}

static void put_u16(reply *r, uint16_t v)
{
    uint8_t b[2] = { (uint8_t)v, (uint8_t)(v >> 8) };
    put(r, b, 2);
}

static void put_u32(reply *r, uint32_t v)
{
    uint8_t b[4] = { (uint8_t)v, (uint8_t)(v >> 8), (uint8_t)(v >> 16), (uint8_t)(v >> 24) };
    put(r, b, 4);
}

static uint32_t begin_tag(reply *r, uint32_t id)
{
    do
    {
        uint8_t b = (uint8_t)(id & 0x7F);
        id >>= 7;
        if (id)
            b |= 0x80;
        put(r, &b, 1);
    } while (id);
    uint8_t length[4] = { 0x80, 0x80, 0x80, 0x00 };
    put(r, length, 4);
    return r->len;
}

static void end_tag(reply *r, uint32_t start)
{
    uint32_t n = r->len - start;
    if (start > r->cap)
        return;
    for (int i = 0; i < 4; i++)
        r->buf[start - 4 + i] = (uint8_t)(((n >> (7 * i)) & 0x7F) | (i < 3 ? 0x80 : 0));
}

static void put_u16_tag(reply *r, uint32_t id, uint16_t v)
{
    uint32_t t = begin_tag(r, id);
    put_u16(r, v);
    end_tag(r, t);
}

static void put_u32_tag(reply *r, uint32_t id, uint32_t v)
{
    uint32_t t = begin_tag(r, id);
    put_u32(r, v);
    end_tag(r, t);
}

/* A string as UTF-16 with its terminating zero, after the attribute flags (0). */
static void put_wstring_tag(reply *r, uint32_t id, const char16_t *text)
{
    uint32_t t = begin_tag(r, id);
    put_u32(r, 0);
    do
        put_u16(r, *text);
    while (*text++);
    end_tag(r, t);
}

static void put_string_tag(reply *r, uint32_t id, const char *text)
{
    uint32_t t = begin_tag(r, id);
    put(r, text, (uint32_t)strlen(text) + 1);
    end_tag(r, t);
}

/* ---- The state of the device. */

enum
{
    E_OK = 0, E_FAILED = 1, E_PARAMETER = 2, E_NO_OBJECT = 16, E_DUPLICATE = 18, E_NOT_SUPPORTED = 24,
    E_INVALID_SESSION = 28, E_VERSION_MISMATCH = 31, E_TYPE_MISMATCH = 32, E_ID_MISMATCH = 33,
    E_UNKNOWN_CMD_GROUP = 769, E_UNKNOWN_CMD = 770
};

/* The application states as 153 numbers them (stubs/Core/Online ApplicationState): stopped, running,
 * halted at a breakpoint. */
enum { APP_STOP = 4, APP_RUN = 5, APP_HALT = 11 };

#define MAX_APPS 8
#define AREA_SIZE 0x100000 /* room for the data of a visualization manager (its memory: 400000 bytes by default) */
#define MAX_AREAS 5
#define AREA_RETAIN 0x10 /* the flag of an area whose values a warm reset keeps (that of the retain variables) */
#define MAX_FORCES 32

typedef struct
{
    char name[64];
    uint32_t session;          /* the application's login, 0 where logged out */
    uint8_t code_id[16], data_id[16];
    uint32_t state, op_state;
    uint8_t data[MAX_AREAS][AREA_SIZE];   /* the values of the application's variables, by data area */
    uint8_t init[MAX_AREAS][AREA_SIZE];   /* and those that its download gave them, which a reset gives back */
    uint16_t area_flags[MAX_AREAS];       /* the flags of the areas, as its download listed them */
    int reset_login;           /* logged in still after a cold reset, which ended its session (153 goes on with 0) */
    int nforces;               /* the forced values: where, and the value they keep */
    struct { uint16_t area; uint32_t offset, size; uint8_t value[8]; } forces[MAX_FORCES];
    int nbreakpoints;          /* the breakpoints set: their code positions, their condition's byte code, hit count */
    struct { uint16_t area; uint32_t offset; uint32_t ncondition; uint8_t condition[64]; uint32_t temporary;
             uint32_t hits, hit_count; uint16_t hit_condition; } breakpoints[32];
    uint16_t halt_area;        /* the code position where it halted last, and the hits of its breakpoint */
    uint32_t halt_offset, halt_hits;
    uint32_t pc;               /* where its code runs (area 0), the positions of the calls it is in, and */
    int depth, resume;         /* whether it goes on from a halt there (the halt's position is not checked again) */
    uint32_t stack[16];
    char info[5][64];          /* the last download's project name, version, author, description, profile */
    uint32_t build_time;       /* and its last modification (seconds since 1970) */
} app_t;

static struct
{
    uint32_t session;          /* the device login, 0 where logged out */
    uint32_t next_session;
    app_t *apps[MAX_APPS];
    uint32_t flags;            /* the target flags of the login: 2 (values on demand) for version 3.5.4.0 */
} s_state = { 0, 0x1001, { 0 }, 0 };

/* The newer version of the test PLC, which monitors by byte code and takes breakpoint conditions. */
#define VERSION_MONITORING_2 0x03050400

static app_t *find_app(const char *name)
{
    for (int i = 0; i < MAX_APPS; i++)
        if (s_state.apps[i] && !strcmp(s_state.apps[i]->name, name))
            return s_state.apps[i];
    return NULL;
}

/* ---- The handlers: one a command group and command. */

/* The tag of a request's error (the result code of the whole request). */
#define TAG_ERROR 0xFF7F

typedef struct
{
    uint16_t group, cmd;
    uint32_t session;
    span content;
} request;

typedef void (*handler)(const request *rq, reply *rp);

/* ---- The device's log (group 5; part 153's LoggerServiceHandler): what happens to the device (logins, creating,
 * downloading, starting, stopping and deleting applications, refused requests), each entry with its handle (from 1),
 * time (seconds since 1970), component, class and text; the last MAX_LOG are kept. */
#define MAX_LOG 64
enum { LOG_INFO = 1, LOG_WARNING = 2, LOG_ERROR = 4 };
enum { CMP_DEVICE = 1, CMP_APP = 2 };
static const char *const s_log_components[] = { "", "CmpDevice", "CmpApp" };
static struct { uint32_t time, cmp, severity; char text[96]; } s_log[MAX_LOG];
static uint32_t s_log_count;

static void device_log(uint32_t cmp, uint32_t severity, const char *format, const char *name)
{
    s_log[s_log_count % MAX_LOG].time = (uint32_t)time(NULL);
    s_log[s_log_count % MAX_LOG].cmp = cmp;
    s_log[s_log_count % MAX_LOG].severity = severity;
    snprintf(s_log[s_log_count++ % MAX_LOG].text, sizeof s_log[0].text, format, name);
}

/* Log 5/1: the entries after the handle (tag 2; without it those from the time of tag 3), oldest first, each a
 * tag 0x81 (handle 1, time 2, tag 3: component, class, error id, info id, text 4), then the end (21). */
static void log_entries(const request *rq, reply *rp)
{
    span after = find_tag(rq->content, 2), from = find_tag(rq->content, 3);
    uint32_t handle = after.p ? get_u32(&after) : 0, since = get_u32(&from);
    for (uint32_t i = s_log_count > MAX_LOG ? s_log_count - MAX_LOG : 0; i < s_log_count; i++)
    {
        if (i + 1 <= handle || (!after.p && s_log[i % MAX_LOG].time < since))
            continue;
        uint32_t t = begin_tag(rp, 0x81);
        put_u32_tag(rp, 1, i + 1);
        put_u32_tag(rp, 2, s_log[i % MAX_LOG].time);
        uint32_t c = begin_tag(rp, 3);
        put_u32(rp, s_log[i % MAX_LOG].cmp);
        put_u32(rp, s_log[i % MAX_LOG].severity);
        put_u32(rp, 0);
        put_u32(rp, 0);
        end_tag(rp, c);
        put_string_tag(rp, 4, s_log[i % MAX_LOG].text);
        end_tag(rp, t);
    }
    put_u16_tag(rp, TAG_ERROR, 21);
}

/* Log 5/2: the names of the components (tags 5), in the order asked. */
static void log_components(const request *rq, reply *rp)
{
    span s = rq->content, content;
    uint32_t id;
    while (next_tag(&s, &id, &content))
    {
        uint32_t cmp = get_u32(&content);
        if (id == 5)
            put_string_tag(rp, 5, cmp <= CMP_APP ? s_log_components[cmp] : "");
    }
}

/* Device 1/1: the identification, compared with what the caller expects. */
static void device_identify(const request *rq, reply *rp)
{
    span expected = find_tag(rq->content, 1);
    uint32_t type = get_u32(&expected), id = get_u32(&expected), version = get_u32(&expected);
    uint32_t t = begin_tag(rp, 1);
    put_u32(rp, s_device.type);
    put_u32(rp, s_device.id);
    put_u32(rp, s_device.version);
    end_tag(rp, t);
    put_wstring_tag(rp, 2, DEVICE_NAME);
    put_wstring_tag(rp, 3, VENDOR_NAME);
    put_wstring_tag(rp, 4, s_device.node_name);
    uint16_t error = E_OK;
    if (expected.p && type != s_device.type)
        error = E_TYPE_MISMATCH;
    else if (expected.p && id != s_device.id)
        error = E_ID_MISMATCH;
    else if (expected.p && version != s_device.version && version != VERSION_MONITORING_2)
        error = E_VERSION_MISMATCH;
    if (expected.p && error == E_OK)
        s_state.flags = version == VERSION_MONITORING_2 ? 2 : 0;
    if (error != E_OK)
        device_log(CMP_DEVICE, LOG_WARNING, "Identification refused: another device was expected", NULL);
    put_u16_tag(rp, 5, error);
}

/* Device 1/2: the login; the stand-in checks no user (those of the user management are only kept), so every
 * user is let in. */
static void device_login(const request *rq, reply *rp)
{
    (void)rq;
    if (!s_state.session)
        s_state.session = s_state.next_session++;
    device_log(CMP_DEVICE, LOG_INFO, "Login", NULL);
    uint32_t t = begin_tag(rp, 130);
    put_u16_tag(rp, 32, E_OK);
    put_u32_tag(rp, 33, s_state.session);
    put_u32_tag(rp, 36, s_state.flags);
    end_tag(rp, t);
}

/* Device 1/3: the logout. */
static void device_logout(const request *rq, reply *rp)
{
    (void)rq;
    s_state.session = 0;
    device_log(CMP_DEVICE, LOG_INFO, "Logout", NULL);
    put_u16_tag(rp, 1, E_OK);
}

/* Application 2/24: the names of the applications. */
static void app_list(const request *rq, reply *rp)
{
    (void)rq;
    uint32_t t = begin_tag(rp, 129);
    for (int i = 0; i < MAX_APPS; i++)
        if (s_state.apps[i])
            put_string_tag(rp, 3, s_state.apps[i]->name);
    end_tag(rp, t);
}

/* Application 2/1: the login to an application (tag 1 its name): its session and ids. */
static void app_login(const request *rq, reply *rp)
{
    char name[64];
    get_string(find_tag(rq->content, 1), name, sizeof name);
    app_t *app = find_app(name);
    uint32_t t = begin_tag(rp, 129);
    uint32_t r = begin_tag(rp, 16);
    put_u16(rp, app ? E_OK : E_NO_OBJECT);
    if (app)
    {
        if (!app->session)
            app->session = s_state.next_session++;
        app->reset_login = 0;
        put_u32(rp, app->session);
        put(rp, app->code_id, 16);
        put(rp, app->data_id, 16);
    }
    end_tag(rp, r);
    end_tag(rp, t);
}

/* The application of a session; session 0 names the one that a cold reset left logged in. */
static app_t *find_session(uint32_t session)
{
    for (int i = 0; i < MAX_APPS; i++)
        if (s_state.apps[i] && (session ? s_state.apps[i]->session == session : s_state.apps[i]->reset_login))
            return s_state.apps[i];
    return NULL;
}

/* The session (tag 17) of a request's node 129, as most application commands send it. */
static app_t *request_app(const request *rq)
{
    span session = find_tag(find_tag(rq->content, 129), 17);
    return session.p ? find_session(get_u32(&session)) : NULL;
}

/* Application 2/3: creates the (empty, stopped) application of the name (node 129, tag 16). */
static void app_create(const request *rq, reply *rp)
{
    char name[64];
    get_string(find_tag(find_tag(rq->content, 129), 16), name, sizeof name);
    uint16_t error = E_OK;
    if (!name[0])
        error = E_PARAMETER;
    else if (find_app(name))
        error = E_DUPLICATE;
    else
    {
        int i = 0;
        while (i < MAX_APPS && s_state.apps[i])
            i++;
        if (i == MAX_APPS)
            error = E_FAILED;
        else
        {
            s_state.apps[i] = calloc(1, sizeof(app_t));
            strcpy(s_state.apps[i]->name, name);
            s_state.apps[i]->state = APP_STOP;
        }
    }
    device_log(CMP_APP, error ? LOG_ERROR : LOG_INFO, error ? "Application '%s' not created" : "Application '%s' created", name);
    put_u16_tag(rp, 1, error);
}

/* Application 2/4: deletes the application of the name (node 129, tag 16) with its values; the reply is
 * node 129 with the error (tag 1). */
static void app_delete(const request *rq, reply *rp)
{
    char name[64];
    get_string(find_tag(find_tag(rq->content, 129), 16), name, sizeof name);
    uint16_t error = E_NO_OBJECT;
    for (int i = 0; i < MAX_APPS; i++)
        if (s_state.apps[i] && !strcmp(s_state.apps[i]->name, name))
        {
            free(s_state.apps[i]);
            s_state.apps[i] = NULL;
            error = E_OK;
        }
    device_log(CMP_APP, error ? LOG_WARNING : LOG_INFO, error ? "Application '%s' to delete not found" : "Application '%s' deleted", name);
    uint32_t t = begin_tag(rp, 129);
    put_u16_tag(rp, 1, error);
    end_tag(rp, t);
}

static uint8_t *app_bytes(app_t *app, uint32_t area, uint32_t offset, uint32_t size);

/* Application 2/5: the download (tag 71: the session, flags, and in the first telegram the code and
 * data ids). The first telegram of a download starts the application anew: stopped, values zero, nothing
 * forced, no breakpoints. */
static void app_download(const request *rq, reply *rp)
{
    span prepare = find_tag(rq->content, 71);
    app_t *app = find_session(get_u32(&prepare));
    uint16_t flags = (uint16_t)get_number(&prepare, 2, 1);
    get_number(&prepare, 2, 1);
    if (!app)
    {
        device_log(CMP_APP, LOG_ERROR, "Download refused: no application logged in", NULL);
        uint32_t t = begin_tag(rp, 72); /* the count of errors, then the errors */
        put_u16(rp, 1);
        put_u16(rp, E_INVALID_SESSION);
        end_tag(rp, t);
        return;
    }
    if (!(flags & 1) && prepare.end - prepare.p >= 32)
    {
        memcpy(app->code_id, prepare.p, 16);
        memcpy(app->data_id, prepare.p + 16, 16);
        memset(app->data, 0, sizeof app->data);
        memset(app->init, 0, sizeof app->init);
        app->nforces = app->nbreakpoints = 0;
        app->state = APP_STOP;
        device_log(CMP_APP, LOG_INFO, "Download of application '%s'", app->name);
    }
    /* The areas (tag 8: their count, the word size, the counts of code pieces and external references, the code
     * and data ids, then each area's size, number and flags). */
    span toc = find_tag(rq->content, 8);
    uint32_t nareas = get_number(&toc, 2, 1);
    if (toc.p)
        toc.p += 42;
    while (nareas-- && toc.end - toc.p >= 8)
    {
        get_u32(&toc);
        uint32_t area = get_number(&toc, 2, 1), area_flags = get_number(&toc, 2, 1);
        if (area < MAX_AREAS)
            app->area_flags[area] = (uint16_t)area_flags;
    }
    /* The code of the POUs (node 136: each in node 137, its location in tag 70: area, offset; its code in
     * tag 64: the count of bytes, the bytes), kept in the application's areas. */
    span pous = find_tag(rq->content, 136), pou;
    uint32_t id;
    while (next_tag(&pous, &id, &pou))
    {
        span location = find_tag(pou, 70), code = find_tag(pou, 64);
        uint32_t area = get_number(&location, 2, 1), offset = get_u32(&location), size = get_u32(&code);
        uint8_t *bytes = id == 137 && code.p && size <= (uint32_t)(code.end - code.p) ? app_bytes(app, area, offset, size) : NULL;
        if (bytes)
        {
            memcpy(bytes, code.p, size);
            memcpy(app->init[area] + offset, code.p, size);
        }
    }
    /* The application's information (node 129: name 6, version 7, author 3, description 5, profile 26,
     * build time 4). */
    span info = find_tag(rq->content, 129);
    static const uint32_t info_tags[5] = { 6, 7, 3, 5, 26 };
    for (int i = 0; info.p && i < 5; i++)
        if (find_tag(info, info_tags[i]).p)
            get_string(find_tag(info, info_tags[i]), app->info[i], sizeof app->info[i]);
    span build_time = find_tag(info, 4);
    if (build_time.p)
        app->build_time = get_u32(&build_time);
}

/* Application 2/41: the information of the application of the name (node 129, tag 16), as its last download
 * gave it: node 135 with the project name (1), version (2), last modification (3), author (4), description
 * (5) and profile (6). */
static void app_info(const request *rq, reply *rp)
{
    char name[64];
    get_string(find_tag(find_tag(rq->content, 129), 16), name, sizeof name);
    app_t *app = find_app(name);
    if (!app)
    {
        put_u16_tag(rp, TAG_ERROR, E_NO_OBJECT);
        return;
    }
    uint32_t t = begin_tag(rp, 135);
    put_string_tag(rp, 1, app->info[0]);
    put_string_tag(rp, 2, app->info[1]);
    put_u32_tag(rp, 3, app->build_time);
    put_string_tag(rp, 4, app->info[2]);
    put_string_tag(rp, 5, app->info[3]);
    put_string_tag(rp, 6, app->info[4]);
    end_tag(rp, t);
}

static uint32_t pou_end(const uint8_t *code, uint32_t pc);
static uint32_t next_pou(const uint8_t *code, uint32_t pc);

/* Application 2/53: the content of the application of the name (node 129, tag 16): node 135 with the code
 * of its last download (tag 5), from which 153 has the language model manager read its POUs. */
static void app_content(const request *rq, reply *rp)
{
    char name[64];
    get_string(find_tag(find_tag(rq->content, 129), 16), name, sizeof name);
    app_t *app = find_app(name);
    if (!app)
    {
        put_u16_tag(rp, TAG_ERROR, E_NO_OBJECT);
        return;
    }
    const uint8_t *code = app->data[0];
    uint32_t size = 0;
    for (uint32_t pou = code[0] ? 0 : AREA_SIZE; pou < AREA_SIZE; pou = next_pou(code, pou))
    {
        for (size = pou_end(code, pou) + 5; size < AREA_SIZE && code[size];)
            size++;
        size++;
    }
    uint32_t t = begin_tag(rp, 135);
    uint32_t c = begin_tag(rp, 5);
    put(rp, code, size < AREA_SIZE ? size : AREA_SIZE);
    end_tag(rp, c);
    end_tag(rp, t);
}

/* Application 2/2: the logout of the application's session (tag 0). */
static void app_logout(const request *rq, reply *rp)
{
    span session = find_tag(rq->content, 0);
    app_t *app = session.p ? find_session(get_u32(&session)) : NULL;
    if (app)
        app->session = app->reset_login = 0;
    put_u16_tag(rp, 1, app ? E_OK : E_INVALID_SESSION);
}

/* Application 2/16 and 2/17: start and stop (tag 117 the result). */
static void app_set_state(const request *rq, reply *rp, uint32_t state)
{
    app_t *app = request_app(rq);
    if (app)
    {
        app->state = state;
        device_log(CMP_APP, LOG_INFO, state == APP_RUN ? "Application '%s' started" : "Application '%s' stopped", app->name);
    }
    put_u16_tag(rp, 117, app ? E_OK : E_INVALID_SESSION);
}

static int next_top(app_t *app, uint32_t from, int *wrapped);

static void app_start(const request *rq, reply *rp)
{
    app_t *app = request_app(rq);
    int wrapped;
    if (app && app->state == APP_HALT)
        app->resume = 1;
    else if (app)
    {
        app->depth = app->resume = 0;
        app->pc = (uint32_t)next_top(app, 0, &wrapped);
    }
    app_set_state(rq, rp, APP_RUN);
}

static void app_stop(const request *rq, reply *rp)
{
    app_set_state(rq, rp, APP_STOP);
}

/* Application 2/18: the reset of the application of the session (node 129: the option, tag 16, as 153 numbers
 * them; the session, tag 17), the result in tag 117. Warm (0) and cold (1) stop it, release its forces and give
 * its variables the values of its download, a warm reset but those of its retain area (the retain and persistent
 * ones); a cold reset ends its session, and 153 goes on logged in with session 0. Origin (2) deletes it. */
static void app_reset(const request *rq, reply *rp)
{
    span node = find_tag(rq->content, 129), option = find_tag(node, 16), session = find_tag(node, 17);
    app_t *app = find_session(get_u32(&session));
    uint16_t how = (uint16_t)get_number(&option, 2, 1);
    put_u16_tag(rp, 117, app ? E_OK : E_INVALID_SESSION);
    if (!app)
        return;
    device_log(CMP_APP, LOG_INFO, how == 2 ? "Application '%s' deleted" : "Application '%s' reset", app->name);
    for (int i = 0; how == 2 && i < MAX_APPS; i++)
        if (s_state.apps[i] == app)
        {
            free(app);
            s_state.apps[i] = NULL;
            return;
        }
    for (int a = 0; a < MAX_AREAS; a++)
        if (how == 1 || !(app->area_flags[a] & AREA_RETAIN))
            memcpy(app->data[a], app->init[a], AREA_SIZE);
    app->nforces = 0;
    app->state = APP_STOP;
    if (how == 1)
        app->session = 0, app->reset_login = 1;
}

/* Runs byte code (ops of 153's ByteCmdCreator, its numbers and the values low byte first, the byte order
 * of the device description's target) on the application's values:
 * address (area, offset), bit, read (size: pushes the value, signed), write (size: the value given),
 * constant (pushes a signed 4-byte value), operator (an Operator of 153's typed expressions: a comparison,
 * + or - of the two values pushed before). Returns 1 with the value on top in *result, 0 on code that
 * can't be run. */
enum { OP_ADDRESS = 0x01, OP_BIT = 0x02, OP_CONSTANT = 0x03, OP_PARAMETER = 0x04, OP_READ = 0x10, OP_WRITE = 0x11, OP_FORCE = 0x12, OP_OPERATOR = 0x20 };
enum { INT_ADD = 10400, INT_SUB = 10401, INT_LT = 10406, INT_GT, INT_LE, INT_GE, INT_EQ, INT_NE };

static int run_code(app_t *app, span code, const uint8_t *value, uint32_t value_size, int64_t *result)
{
    int64_t stack[16];
    int n = 0, bit = -1;
    uint32_t area = 0, offset = 0;
    while (code.p < code.end && *code.p)
    {
        uint8_t op = *code.p++;
        if (op == OP_ADDRESS)
        {
            area = get_number(&code, 2, 0);
            offset = get_number(&code, 4, 0);
            bit = -1;
        }
        else if (op == OP_BIT)
            bit = code.p < code.end ? *code.p++ : 0;
        else if (op == OP_READ || op == OP_WRITE)
        {
            uint32_t size = get_number(&code, 4, 0);
            uint8_t *bytes = app_bytes(app, area, offset, size);
            if (!bytes || n == 16 || size - 1 > 7)
                return 0;
            if (op == OP_WRITE)
            {
                if (value_size < size)
                    return 0;
                memcpy(bytes, value, size);
                continue;
            }
            int64_t v = size ? (int8_t)bytes[size - 1] : 0;
            for (uint32_t i = size - 1; i-- > 0;)
                v = v * 256 + bytes[i];
            stack[n++] = bit >= 0 ? (bytes[0] >> bit) & 1 : v;
        }
        else if (op == OP_CONSTANT && n < 16)
            stack[n++] = (int32_t)get_number(&code, 4, 0);
        else if (op == OP_OPERATOR && n >= 2)
        {
            uint32_t code_op = get_number(&code, 2, 0);
            int64_t b = stack[--n], a = stack[n - 1];
            switch (code_op)
            {
            case INT_ADD: a = a + b; break;
            case INT_SUB: a = a - b; break;
            case INT_LT: a = a < b; break;
            case INT_GT: a = a > b; break;
            case INT_LE: a = a <= b; break;
            case INT_GE: a = a >= b; break;
            case INT_EQ: a = a == b; break;
            case INT_NE: a = a != b; break;
            default: return 0;
            }
            stack[n - 1] = a;
        }
        else
            return 0;
    }
    if (n)
        *result = stack[n - 1];
    return 1;
}

/* Whether the breakpoint's condition holds: 1 where it has none or it is true, 0 where false, -1 where
 * its code can't be run. */
static int condition_holds(app_t *app, int i)
{
    int64_t value = 0;
    span code = { app->breakpoints[i].condition, app->breakpoints[i].condition + app->breakpoints[i].ncondition };
    if (!app->breakpoints[i].ncondition)
        return 1;
    return run_code(app, code, NULL, 0, &value) ? value != 0 : -1;
}

/* The code of the stand-in compiler (area 0): POU after POU, each a statement after the other ('S', one byte),
 * a statement's calls after it ('C', the code position of the POU called, four bytes low byte first, and the
 * instance it runs for: area, two bytes, and offset, four bytes; 0xFFFF and -1 where that is none), the
 * end ('R'), then the POU's checksum (four bytes) and name (ending in a zero byte); a zero byte ends the code. */
enum { CODE_STATEMENT = 'S', CODE_CALL = 'C', CODE_END = 'R', CALL_SIZE = 11 };

static uint32_t code_target(const uint8_t *code, uint32_t pc)
{
    return code[pc + 1] | code[pc + 2] << 8 | code[pc + 3] << 16 | (uint32_t)code[pc + 4] << 24;
}

/* The position of the end of the POU that starts at the position, AREA_SIZE where the code ends before. */
static uint32_t pou_end(const uint8_t *code, uint32_t pc)
{
    while (pc + 5 <= AREA_SIZE && (code[pc] == CODE_STATEMENT || code[pc] == CODE_CALL))
        pc += code[pc] == CODE_CALL ? CALL_SIZE : 1;
    return pc < AREA_SIZE && code[pc] == CODE_END ? pc : AREA_SIZE;
}

/* The start of the next POU after the one that starts at the position (AREA_SIZE where there is none). */
static uint32_t next_pou(const uint8_t *code, uint32_t pc)
{
    pc = pou_end(code, pc);
    if (pc + 5 >= AREA_SIZE)
        return AREA_SIZE;
    pc += 5;
    while (pc < AREA_SIZE && code[pc])
        pc++;
    return pc + 1 < AREA_SIZE && code[pc + 1] ? pc + 1 : AREA_SIZE;
}

/* The first POU from the position on that no code calls (as a task calls it), else the first of the code
 * (*wrapped then 1); -1 where there is none. */
static int next_top(app_t *app, uint32_t from, int *wrapped)
{
    const uint8_t *code = app->data[0];
    *wrapped = 0;
    for (int pass = 0; pass < 2; pass++, from = 0, *wrapped = 1)
        for (uint32_t start = code[0] ? 0 : AREA_SIZE; start < AREA_SIZE; start = next_pou(code, start))
        {
            int called = 0;
            for (uint32_t pou = 0; pou < AREA_SIZE && !called; pou = next_pou(code, pou))
                for (uint32_t pc = pou; pc < pou_end(code, pou) && !called; pc += code[pc] == CODE_CALL ? CALL_SIZE : 1)
                    called = code[pc] == CODE_CALL && code_target(code, pc) == start;
            if (start >= from && !called)
                return (int)start;
        }
    return -1;
}

/* Whether the breakpoint at the position (its condition holding) halts the application there: its hit count
 * (counted where its condition holds) is that of the hit count condition as 153 numbers them: any, equal to,
 * greater than or equal to, a multiple of the hit count given (any where that is 0, as a step's). */
static int breakpoint_halts(app_t *app, uint32_t pc)
{
    for (int i = 0; i < app->nbreakpoints; i++)
    {
        if (app->breakpoints[i].area || app->breakpoints[i].offset != pc || condition_holds(app, i) != 1)
            continue;
        uint32_t hits = ++app->breakpoints[i].hits, n = app->breakpoints[i].hit_count;
        switch (n ? app->breakpoints[i].hit_condition : 0)
        {
        case 2: if (hits != n) continue; break;
        case 3: if (hits < n) continue; break;
        case 4: if (hits % n) continue; break;
        }
        app->halt_hits = hits;
        return 1;
    }
    return 0;
}

/* Runs the application's code from where it is, a cycle at most: each statement, entering the POUs that a
 * statement calls and returning after the call. 1 where it halts at a breakpoint on the way. */
static int run_cycle(app_t *app)
{
    const uint8_t *code = app->data[0];
    uint32_t start = app->pc;
    int start_depth = app->depth, wrapped = 0, top;
    for (int steps = 0; steps < 100000 && app->pc < AREA_SIZE; steps++)
    {
        uint32_t pc = app->pc;
        if (!app->resume && breakpoint_halts(app, pc))
            return 1;
        app->resume = 0;
        if (code[pc] == CODE_STATEMENT)
            app->pc = pc + 1;
        else if (code[pc] == CODE_CALL && code_target(code, pc) < AREA_SIZE && app->depth < 16)
        {
            app->stack[app->depth++] = pc;
            app->pc = code_target(code, pc);
        }
        else if (code[pc] == CODE_CALL)
            app->pc = pc + CALL_SIZE;
        else if (app->depth)
            app->pc = app->stack[--app->depth] + CALL_SIZE;
        else
        {
            int wraps;
            top = next_top(app, next_pou(code, pc), &wraps);
            if (top < 0)
                return 0;
            wrapped |= wraps;
            app->pc = (uint32_t)top;
        }
        if (wrapped && app->pc == start && app->depth == start_depth)
            return 0;
    }
    return 0;
}

/* One cycle of the running applications: the tasks' information that their download gave (area 2 from offset 16:
 * the count, then for each task the data offsets of its status, cycle count and IEC cycle count) is valid and counts it. */
static void task_cycle(void)
{
    for (int i = 0; i < MAX_APPS; i++)
    {
        app_t *app = s_state.apps[i];
        uint32_t n = 0, at[3], count;
        uint16_t valid = 1;
        if (app && app->state == APP_RUN)
            memcpy(&n, app->data[2] + 16, 4);
        for (uint32_t t = 0; t < n && 32 + 12 * t <= AREA_SIZE; t++)
        {
            memcpy(at, app->data[2] + 20 + 12 * t, 12);
            if (at[0] + 2 <= AREA_SIZE)
                memcpy(app->data[1] + at[0], &valid, 2);
            for (int k = 1; k < 3 && at[k] + 4 <= AREA_SIZE; k++)
            {
                memcpy(&count, app->data[1] + at[k], 4);
                count++;
                memcpy(app->data[1] + at[k], &count, 4);
            }
        }
    }
}

/* Application 2/20: the state of the application of the session (node 129, tag 16): node 130 with the
 * result, the application state and the operating state (tag 19: 1 where values are forced; halted, also
 * debugging 1 and breakpoint 2), and where it is halted its position (tag 20: area, offset) and the hits of
 * its breakpoint (tag 21). A running application that has breakpoints runs its code (at once, a cycle a
 * request) to where one halts it; halted, it drops its temporary breakpoints (those of a step) and stays
 * until started. */
static void app_status(const request *rq, reply *rp)
{
    span session = find_tag(find_tag(rq->content, 129), 16);
    app_t *app = find_session(get_u32(&session));
    if (app && app->state == APP_RUN && app->nbreakpoints && run_cycle(app))
    {
        app->state = APP_HALT;
        app->halt_area = 0;
        app->halt_offset = app->pc;
        for (int i = app->nbreakpoints - 1; i >= 0; i--)
            if (app->breakpoints[i].temporary)
                app->breakpoints[i] = app->breakpoints[--app->nbreakpoints];
    }
    uint32_t t = begin_tag(rp, 130);
    uint32_t r = begin_tag(rp, 19);
    put_u16(rp, app ? E_OK : E_INVALID_SESSION);
    if (app)
    {
        put_u32(rp, app->state);
        put_u32(rp, (app->nforces ? 1u : 0u) | (app->state == APP_HALT ? 3u : 0u));
    }
    end_tag(rp, r);
    if (app && app->state == APP_HALT)
    {
        uint32_t p = begin_tag(rp, 20);
        put_u16(rp, app->halt_area);
        put_u32(rp, app->halt_offset);
        end_tag(rp, p);
        put_u32_tag(rp, 21, app->halt_hits);
    }
    end_tag(rp, t);
}

/* Application 2/22: the call stack of the application of the session (node 129, tag 17): halted, an entry
 * (node 131) for the position and then for each call it is in, innermost first, the position of the call
 * (tag 18: area, offset) with the instance its code runs for (tag 19: area, offset; that of the call that
 * entered it, none for the POU that the task calls: area 0xFFFF, offset -1). */
static void app_call_stack(const request *rq, reply *rp)
{
    app_t *app = request_app(rq);
    if (!app || app->state != APP_HALT)
        return;
    for (int i = app->depth; i >= 0; i--)
    {
        uint32_t t = begin_tag(rp, 131);
        uint32_t p = begin_tag(rp, 18);
        put_u16(rp, app->halt_area);
        put_u32(rp, i == app->depth ? app->halt_offset : app->stack[i]);
        end_tag(rp, p);
        const uint8_t *instance = i ? app->data[0] + app->stack[i - 1] + 5 : (const uint8_t *)"\xFF\xFF\xFF\xFF\xFF\xFF";
        p = begin_tag(rp, 19);
        put_u16(rp, (uint16_t)(instance[0] | instance[1] << 8));
        put_u32(rp, instance[2] | instance[3] << 8 | instance[4] << 16 | (uint32_t)instance[5] << 24);
        end_tag(rp, p);
        end_tag(rp, t);
    }
}

/* The breakpoint of the request (node 129, tag 18: area, then for a set the count of successors and
 * whether it is temporary, then the offset), its index in the application's list or -1. */
static int request_breakpoint(app_t *app, const request *rq, int set, uint16_t *area, uint32_t *offset, uint32_t *temporary)
{
    span position = find_tag(find_tag(rq->content, 129), 18);
    *area = (uint16_t)get_number(&position, 2, 1);
    if (set)
    {
        get_number(&position, 2, 1);
        *temporary = get_u32(&position);
    }
    *offset = get_u32(&position);
    for (int i = 0; app && i < app->nbreakpoints; i++)
        if (app->breakpoints[i].area == *area && app->breakpoints[i].offset == *offset)
            return i;
    return -1;
}

/* Application 2/19: sets a breakpoint (the tag of the request's error tells where it can't be). */
static void app_set_breakpoint(const request *rq, reply *rp)
{
    app_t *app = request_app(rq);
    uint16_t area;
    uint32_t offset, temporary;
    int i = request_breakpoint(app, rq, 1, &area, &offset, &temporary);
    if (!app)
        put_u16_tag(rp, TAG_ERROR, E_INVALID_SESSION);
    else if (i < 0 && app->nbreakpoints == (int)(sizeof app->breakpoints / sizeof app->breakpoints[0]))
        put_u16_tag(rp, TAG_ERROR, E_FAILED);
    else
    {
        /* The condition (tag 21, byte code), kept with the breakpoint; set again, it is replaced. */
        span condition = find_tag(find_tag(rq->content, 129), 21);
        uint32_t ncondition = condition.p ? (uint32_t)(condition.end - condition.p) : 0;
        if (ncondition > sizeof app->breakpoints[0].condition)
        {
            put_u16_tag(rp, TAG_ERROR, 1293); /* the condition is too complex */
            return;
        }
        int fresh = i < 0;
        if (i < 0)
            app->breakpoints[i = app->nbreakpoints++].temporary = temporary;
        else
            app->breakpoints[i].temporary &= temporary; /* a breakpoint set stays where a step passes */
        app->breakpoints[i].area = area;
        app->breakpoints[i].offset = offset;
        app->breakpoints[i].ncondition = ncondition;
        if (ncondition)
            memcpy(app->breakpoints[i].condition, condition.p, ncondition);
        /* The hit count and its condition (tag 19, where given; a step's keeps those of a breakpoint set
         * there), and the hits from now on. */
        span hit = find_tag(find_tag(rq->content, 129), 19);
        if (fresh || !temporary)
        {
            app->breakpoints[i].hit_count = get_u32(&hit);
            app->breakpoints[i].hit_condition = hit.p ? (uint16_t)get_number(&hit, 2, 1) : 0;
            app->breakpoints[i].hits = 0;
        }
        if (condition_holds(app, i) < 0)
        {
            app->breakpoints[i] = app->breakpoints[--app->nbreakpoints];
            put_u16_tag(rp, TAG_ERROR, 1293);
        }
    }
}

/* Application 2/21: deletes a breakpoint; halted there, the application runs on. */
static void app_delete_breakpoint(const request *rq, reply *rp)
{
    app_t *app = request_app(rq);
    uint16_t area;
    uint32_t offset, temporary;
    int i = request_breakpoint(app, rq, 0, &area, &offset, &temporary);
    if (!app)
        put_u16_tag(rp, TAG_ERROR, E_INVALID_SESSION);
    else if (i >= 0)
    {
        app->breakpoints[i] = app->breakpoints[--app->nbreakpoints];
        if (app->state == APP_HALT && app->halt_area == area && app->halt_offset == offset)
            app->state = APP_RUN;
    }
}

/* Application 2/32: releases the forced values (they keep their last value); tag 0 tells it is done. */
static void app_release_forces(const request *rq, reply *rp)
{
    app_t *app = request_app(rq);
    if (!app)
    {
        put_u16_tag(rp, 1, E_INVALID_SESSION);
        return;
    }
    app->nforces = 0;
    put_u16_tag(rp, 0, E_OK);
}

/* Application 2/33: the forced values of the application of the session (node 129, tag 17: the session,
 * the data id, the index to start at): node 129 with the result (tag 1) and each forced value (tag 17:
 * area, offset, size, its bytes). */
static void app_force_list(const request *rq, reply *rp)
{
    span request_tag = find_tag(find_tag(rq->content, 129), 17);
    app_t *app = request_tag.p ? find_session(get_u32(&request_tag)) : NULL;
    if (request_tag.end - request_tag.p >= 16)
        request_tag.p += 16; /* the data id */
    uint32_t first = get_u32(&request_tag);
    if (!app)
    {
        put_u16_tag(rp, TAG_ERROR, E_INVALID_SESSION); /* the request's error, which ends 153's reading */
        return;
    }
    uint32_t t = begin_tag(rp, 129);
    put_u16_tag(rp, 1, E_OK);
    for (int f = (int)first; f < app->nforces; f++)
    {
        uint32_t v = begin_tag(rp, 17);
        put_u16(rp, app->forces[f].area);
        put_u32(rp, app->forces[f].offset);
        put_u16(rp, (uint16_t)app->forces[f].size);
        put(rp, app->data[app->forces[f].area] + app->forces[f].offset, app->forces[f].size);
        end_tag(rp, v);
    }
    end_tag(rp, t);
}

/* The bytes of an area of the application at the offset, NULL where they lie outside the areas. */
static uint8_t *app_bytes(app_t *app, uint32_t area, uint32_t offset, uint32_t size)
{
    if (area >= MAX_AREAS || offset > AREA_SIZE || size > AREA_SIZE - offset)
        return NULL;
    return app->data[area] + offset;
}

/* The application of a monitoring request: its container (tag 142) starts with the application header
 * (tag 141: the session and the data id). */
static app_t *monitoring_app(const request *rq, span *container)
{
    *container = find_tag(rq->content, 142);
    span header = find_tag(*container, 141);
    return header.p ? find_session(get_u32(&header)) : NULL;
}

/* Monitoring 3/1: the values of the variables read (tags 139: area, offset, size, variable id), in tag 1
 * as each variable's id followed by its bytes. */
static void monitoring_read(const request *rq, reply *rp)
{
    span container, content;
    uint32_t id;
    app_t *app = monitoring_app(rq, &container);
    if (!app)
    {
        put_u16_tag(rp, TAG_ERROR, E_INVALID_SESSION);
        return;
    }
    uint32_t t = begin_tag(rp, 1);
    while (next_tag(&container, &id, &content))
    {
        if (id != 139)
            continue;
        uint32_t area = get_number(&content, 2, 1), offset = get_u32(&content), size = get_number(&content, 2, 1);
        uint16_t var = (uint16_t)get_number(&content, 2, 1);
        uint8_t *bytes = app_bytes(app, area, offset, size);
        if (!bytes)
        {
            /* The id with its top bit set: the first of the variable's bytes is the error. */
            uint8_t value[1] = { E_PARAMETER };
            put_u16(rp, (uint16_t)(var | 0x8000));
            for (uint32_t i = 0; i < size; i++)
            {
                put(rp, value, 1);
                value[0] = 0;
            }
            continue;
        }
        put_u16(rp, var);
        put(rp, bytes, size);
    }
    end_tag(rp, t);
}

static void put_value(app_t *app, uint32_t area, uint32_t offset, uint32_t size, const uint8_t *value, int how);

/* Monitoring 3/2 and 3/3: writes the values (tags 139: [force flags,] area, offset, size, bytes). A force
 * (flags 0xFFFF) writes the value and keeps it forced; an unforce (0) releases it, an unforce and restore
 * (1) also puts back the value from before the force. */
static void monitoring_write_values(const request *rq, reply *rp, int force)
{
    span container, content;
    uint32_t id;
    app_t *app = monitoring_app(rq, &container);
    if (!app)
    {
        put_u16_tag(rp, TAG_ERROR, E_INVALID_SESSION);
        return;
    }
    while (next_tag(&container, &id, &content))
    {
        if (id != 139)
            continue;
        uint32_t flags = force ? get_number(&content, 2, 1) : 0xFFFF;
        uint32_t area = get_number(&content, 2, 1), offset = get_u32(&content), size = get_number(&content, 2, 1);
        uint8_t *bytes = app_bytes(app, area, offset, size);
        if (!bytes || size > (uint32_t)(content.end - content.p))
            continue;
        put_value(app, area, offset, size, content.p, !force ? 0 : flags == 0xFFFF ? 3 : flags == 1 ? 2 : 1);
    }
}

/* Puts a value at the area and offset: how 0 writes it, 3 forces it (written and kept forced), 1 releases
 * its force, 2 releases it and puts back the value from before the force. */
static void put_value(app_t *app, uint32_t area, uint32_t offset, uint32_t size, const uint8_t *value, int how)
{
    uint8_t *bytes = app_bytes(app, area, offset, size);
    int f = 0;
    while (f < app->nforces && !(app->forces[f].area == area && app->forces[f].offset == offset))
        f++;
    if (how == 1 || how == 2)
    {
        if (f == app->nforces)
            return;
        if (how == 2 && app->forces[f].size <= sizeof app->forces[f].value)
            memcpy(bytes, app->forces[f].value, app->forces[f].size);
        app->forces[f] = app->forces[--app->nforces];
        return;
    }
    if (how == 3 && f == app->nforces && app->nforces < MAX_FORCES)
    {
        app->forces[f].area = (uint16_t)area;
        app->forces[f].offset = offset;
        app->forces[f].size = size;
        memcpy(app->forces[f].value, bytes, size < sizeof app->forces[f].value ? size : sizeof app->forces[f].value);
        app->nforces++;
    }
    memcpy(bytes, value, size);
}

static void monitoring_write(const request *rq, reply *rp)
{
    monitoring_write_values(rq, rp, 0);
}

static void monitoring_force(const request *rq, reply *rp)
{
    monitoring_write_values(rq, rp, 1);
}

/* The bytes that simple byte code reaches (address, [bit,] then the access op with its size), NULL for other code. */
static uint8_t *code_bytes(app_t *app, span code, uint8_t op, uint32_t *area, uint32_t *offset, uint32_t *size, int *bit)
{
    *bit = -1;
    if (code.end - code.p < 7 || *code.p++ != OP_ADDRESS)
        return NULL;
    *area = get_number(&code, 2, 0);
    *offset = get_number(&code, 4, 0);
    if (code.p < code.end && *code.p == OP_BIT && code.end - code.p >= 2)
    {
        *bit = code.p[1];
        code.p += 2;
    }
    if (code.end - code.p < 5 || *code.p++ != op)
        return NULL;
    *size = get_number(&code, 4, 0);
    return app_bytes(app, *area, *offset, *size);
}

static const uint8_t *parameter_bytes(span code, uint32_t *size);

/* Monitoring 2 (27/1): reads the values of the list (tag 2, after the application header, tag 1: the
 * session, the data id; without it the device's parameters): each the variable's id (its size code in the
 * top two bits; code 0: the size follows), the byte code's length and the byte code that reads it. The reply
 * (tag 64) gives each id with the value's bytes, or the id with bit 14 set and the error (4 bytes) where the
 * code can't be run. */
static void monitoring2_read(const request *rq, reply *rp)
{
    span header = find_tag(rq->content, 1), list = find_tag(rq->content, 2);
    app_t *app = header.p ? find_session(get_u32(&header)) : NULL;
    if (header.p && !app)
    {
        put_u16_tag(rp, TAG_ERROR, E_INVALID_SESSION);
        return;
    }
    uint32_t t = begin_tag(rp, 64);
    while (list.end - list.p >= 4)
    {
        uint32_t id = get_number(&list, 2, 1), var = id & 0x3FFF, size = (uint32_t[]){ 0, 1, 2, 4 }[id >> 14];
        if (!var)
            break;
        if (!size)
            size = get_u32(&list);
        uint32_t length = get_number(&list, 2, 1), area, offset, access_size;
        span code = { list.p, list.p + (length < (uint32_t)(list.end - list.p) ? length : (uint32_t)(list.end - list.p)) };
        list.p = code.end;
        int bit = -1;
        int64_t value = 0;
        const uint8_t *bytes = code.p < code.end && *code.p == OP_PARAMETER ? parameter_bytes(code, &access_size)
            : app ? code_bytes(app, code, OP_READ, &area, &offset, &access_size, &bit) : NULL;
        if (bytes && bit < 0 && access_size == size)
        {
            put_u16(rp, (uint16_t)var);
            put(rp, bytes, size);
        }
        else if (app && size <= 8 && run_code(app, code, NULL, 0, &value))
        {
            put_u16(rp, (uint16_t)var);
            for (uint32_t i = 0; i < size; i++, value >>= 8)
                put(rp, &(uint8_t){ (uint8_t)value }, 1);
        }
        else
        {
            put_u16(rp, (uint16_t)(var | 0x4000));
            put_u32(rp, 2); /* unsupported data type */
        }
    }
    end_tag(rp, t);
}

/* Monitoring 2 (27/2 and 27/3): writes or forces the values of the list (tag 3, after the application
 * header): each a command (0: write, 1: release the force, 2: release it and restore, 3: force), the
 * value's size and bytes, the byte code's length and the byte code that writes or forces it (at most the
 * variable's size; a STRING's value, its text and terminator, may be shorter). */
static void monitoring2_write(const request *rq, reply *rp)
{
    span header = find_tag(rq->content, 1), list = find_tag(rq->content, 3);
    app_t *app = header.p ? find_session(get_u32(&header)) : NULL;
    if (!app)
    {
        put_u16_tag(rp, TAG_ERROR, E_INVALID_SESSION);
        return;
    }
    while (list.end - list.p >= 8)
    {
        uint32_t cmd = get_number(&list, 2, 1), size = get_u32(&list);
        if (size > (uint32_t)(list.end - list.p))
            break;
        const uint8_t *value = list.p;
        list.p += size;
        uint32_t length = get_number(&list, 2, 1), area, offset, access_size;
        span code = { list.p, list.p + (length < (uint32_t)(list.end - list.p) ? length : (uint32_t)(list.end - list.p)) };
        list.p = code.end;
        int bit;
        if (code_bytes(app, code, rq->cmd == 3 ? OP_FORCE : OP_WRITE, &area, &offset, &access_size, &bit))
            put_value(app, area, offset, size < access_size ? size : access_size, value, cmd);
    }
}

/* ---- Files (service group 8): kept in memory on the device, by their full name. A download (to the
 * device) fills a transfer session's buffer, stored as the file at its end where size and CRC match; an
 * upload (from the device) reads the file in chunks. */

#define MAX_FILES 64
#define MAX_TRANSFERS 4
#define UPLOAD_CHUNK 1024

/* The file-transfer status codes that 153 tells apart. */
enum { FT_FILE_NOT_FOUND = 16, FT_DUPLICATE = 18, FT_SIZE_MISMATCH = 2048, FT_CRC_MISMATCH = 2049 };

typedef struct
{
    char name[256];
    uint8_t *data;
    uint32_t size;
} file_t;

static file_t s_files[MAX_FILES];

static struct
{
    uint32_t session;          /* 0 where the slot is free */
    int upload;                /* 1: from the device, 0: to the device */
    char name[256];
    uint8_t *data;
    uint32_t size, pos, crc;   /* the buffer, its position, and the size and CRC announced */
} s_transfers[MAX_TRANSFERS];

/* The CRC-32 (polynomial 0x04C11DB7 reflected, start and final xor 0xFFFFFFFF) as 153's CRCSum. */
static uint32_t crc32_of(const uint8_t *p, uint32_t n)
{
    uint32_t crc = 0xFFFFFFFF;
    while (n--)
    {
        crc ^= *p++;
        for (int k = 0; k < 8; k++)
            crc = (crc >> 1) ^ (0xEDB88320 & (0 - (crc & 1)));
    }
    return crc ^ 0xFFFFFFFF;
}

static file_t *find_file(const char *name)
{
    while (*name == '/')
        name++;
    for (int i = 0; i < MAX_FILES; i++)
        if (s_files[i].data && !strcmp(s_files[i].name, name))
            return &s_files[i];
    return NULL;
}

/* Stores the bytes as the file of the name (replacing an older one); 0 where the device is full. */
static int store_file(const char *name, const uint8_t *data, uint32_t size)
{
    while (*name == '/')
        name++;
    file_t *f = find_file(name);
    for (int i = 0; i < MAX_FILES && !f; i++)
        if (!s_files[i].data)
            f = &s_files[i];
    if (!f)
        return 0;
    uint8_t *copy = malloc(size ? size : 1);
    memcpy(copy, data, size);
    free(f->data);
    f->data = copy;
    f->size = size;
    strncpy(f->name, name, sizeof f->name - 1);
    return 1;
}

static int find_transfer(uint32_t session)
{
    for (int i = 0; i < MAX_TRANSFERS; i++)
        if (session && s_transfers[i].session == session)
            return i;
    return -1;
}

static void end_transfer(int i)
{
    free(s_transfers[i].data);
    memset(&s_transfers[i], 0, sizeof s_transfers[i]);
}

/* The name (tag 1) and the announced CRC and size (tag 2) of a request. */
static void get_file_request(const request *rq, char *name, size_t size, uint32_t *crc, uint32_t *length)
{
    get_string(find_tag(rq->content, 1), name, size);
    span info = find_tag(rq->content, 2);
    *crc = info.p ? get_u32(&info) : 0;
    *length = info.p ? get_u32(&info) : 0;
}

/* The name, CRC and size of a file (tags 1, 2) and a status (tag 8). */
static void put_file_info(reply *rp, const char *name, uint32_t crc, uint32_t size, uint16_t status)
{
    put_string_tag(rp, 1, name);
    uint32_t t = begin_tag(rp, 2);
    put_u32(rp, crc);
    put_u32(rp, size);
    end_tag(rp, t);
    put_u16_tag(rp, 8, status);
}

/* File 8/1: the CRC and size of a file on the device (status "not found" where there is none). */
static void file_info(const request *rq, reply *rp)
{
    char name[256];
    uint32_t crc, length;
    get_file_request(rq, name, sizeof name, &crc, &length);
    file_t *f = find_file(name);
    uint32_t t = begin_tag(rp, 0x81);
    if (f)
        put_file_info(rp, name, crc32_of(f->data, f->size), f->size, E_OK);
    else
        put_file_info(rp, name, 0, 0, FT_FILE_NOT_FOUND);
    end_tag(rp, t);
}

/* File 8/2, 8/3 (to the device) and 8/5, 8/6 (from the device): a transfer session begins; a restart
 * keeps what the device holds (8/3) or what the caller holds (8/6: its size) and goes on after it. */
static void file_begin(const request *rq, reply *rp)
{
    char name[256];
    uint32_t crc, length;
    get_file_request(rq, name, sizeof name, &crc, &length);
    int upload = rq->cmd >= 5;
    file_t *f = find_file(name);
    uint16_t status = E_OK;
    int slot = -1;
    for (int i = 0; i < MAX_TRANSFERS; i++)
        if (s_transfers[i].session && !strcmp(s_transfers[i].name, name))
            status = FT_DUPLICATE;
        else if (!s_transfers[i].session && slot < 0)
            slot = i;
    if (upload && !f)
        status = FT_FILE_NOT_FOUND;
    if (status == E_OK && slot < 0)
        status = E_FAILED;
    uint32_t t = begin_tag(rp, 0x84);
    if (status != E_OK)
    {
        put_file_info(rp, name, 0, 0, status);
        end_tag(rp, t);
        return;
    }
    s_transfers[slot].session = s_state.next_session++;
    s_transfers[slot].upload = upload;
    strncpy(s_transfers[slot].name, name, sizeof s_transfers[slot].name - 1);
    if (upload)
    {
        s_transfers[slot].size = f->size;
        s_transfers[slot].crc = crc32_of(f->data, f->size);
        s_transfers[slot].data = malloc(f->size ? f->size : 1);
        memcpy(s_transfers[slot].data, f->data, f->size);
        s_transfers[slot].pos = rq->cmd == 6 && length <= f->size ? length : 0;
    }
    else
    {
        s_transfers[slot].size = length;
        s_transfers[slot].crc = crc;
        s_transfers[slot].data = malloc(length ? length : 1);
        s_transfers[slot].pos = 0;
        if (rq->cmd == 3 && f && f->size <= length)
        {
            memcpy(s_transfers[slot].data, f->data, f->size);
            s_transfers[slot].pos = f->size;
        }
    }
    put_string_tag(rp, 1, name);
    uint32_t i = begin_tag(rp, 2);
    put_u32(rp, upload ? s_transfers[slot].crc : crc);
    put_u32(rp, s_transfers[slot].size);
    end_tag(rp, i);
    put_u32_tag(rp, 3, s_transfers[slot].session);
    put_u16_tag(rp, 8, E_OK);
    end_tag(rp, t);
}

/* File 8/4: the next bytes to the device (tag 6 their count, tag 5 the session and the bytes). */
static void file_put_data(const request *rq, reply *rp)
{
    span count = find_tag(rq->content, 6), data = find_tag(rq->content, 5);
    uint32_t n = count.p ? get_u32(&count) : 0;
    int i = data.p ? find_transfer(get_u32(&data)) : -1;
    if (i < 0 || s_transfers[i].upload)
    {
        put_u16_tag(rp, 5, E_PARAMETER);
        return;
    }
    if (n > (uint32_t)(data.end - data.p) || n > s_transfers[i].size - s_transfers[i].pos)
    {
        put_u16_tag(rp, 5, FT_SIZE_MISMATCH);
        return;
    }
    memcpy(s_transfers[i].data + s_transfers[i].pos, data.p, n);
    s_transfers[i].pos += n;
    put_u16_tag(rp, 5, E_OK);
}

/* File 8/7: the next bytes from the device (tag 5 the session): their count (tag 6) and the bytes, in
 * tag 5, or in tag 7 where they are the last. */
static void file_get_data(const request *rq, reply *rp)
{
    span session = find_tag(rq->content, 5);
    int i = session.p ? find_transfer(get_u32(&session)) : -1;
    if (i < 0 || !s_transfers[i].upload)
    {
        put_u16_tag(rp, 8, E_PARAMETER);
        return;
    }
    uint32_t n = s_transfers[i].size - s_transfers[i].pos;
    if (n > UPLOAD_CHUNK)
        n = UPLOAD_CHUNK;
    put_u32_tag(rp, 6, n);
    uint32_t t = begin_tag(rp, s_transfers[i].pos + n < s_transfers[i].size ? 5 : 7);
    put(rp, s_transfers[i].data + s_transfers[i].pos, n);
    end_tag(rp, t);
    s_transfers[i].pos += n;
}

/* File 8/8: the end of a transfer (tag 7 the session and the name). A download is stored where its size
 * and CRC are those announced; an upload answers the file's CRC and size (tag 2). */
static void file_end(const request *rq, reply *rp)
{
    span session = find_tag(rq->content, 7);
    int i = session.p ? find_transfer(get_u32(&session)) : -1;
    if (i < 0)
    {
        put_u16_tag(rp, 7, E_PARAMETER);
        return;
    }
    uint16_t status = E_OK;
    if (s_transfers[i].upload)
    {
        put_u16_tag(rp, 7, E_OK);
        uint32_t t = begin_tag(rp, 2);
        put_u32(rp, s_transfers[i].crc);
        put_u32(rp, s_transfers[i].size);
        end_tag(rp, t);
    }
    else
    {
        if (s_transfers[i].pos != s_transfers[i].size)
            status = FT_SIZE_MISMATCH;
        else if (crc32_of(s_transfers[i].data, s_transfers[i].size) != s_transfers[i].crc)
            status = FT_CRC_MISMATCH;
        else if (!store_file(s_transfers[i].name, s_transfers[i].data, s_transfers[i].size))
            status = E_FAILED;
        put_u16_tag(rp, 7, status);
    }
    end_transfer(i);
}

/* File 8/9: a transfer is given up (tag 7 the session). */
static void file_cancel(const request *rq, reply *rp)
{
    span session = find_tag(rq->content, 7);
    int i = session.p ? find_transfer(get_u32(&session)) : -1;
    if (i >= 0)
        end_transfer(i);
    put_u16_tag(rp, 7, i >= 0 ? E_OK : E_PARAMETER);
}

/* File 8/12: the entries of a directory (tag 1 its path): its files and the directories below it, each
 * an object of the result (0x81) with its name (tag 2) and attributes (tag 3: times, size, flag 2 for a
 * directory). */
static void file_dir_info(const request *rq, reply *rp)
{
    char dir[256];
    get_string(find_tag(rq->content, 1), dir, sizeof dir);
    size_t start = 0, n = strlen(dir);
    while (dir[start] == '/')
        start++;
    while (n > start && dir[n - 1] == '/')
        dir[--n] = 0;
    const char *path = dir + start;
    size_t length = strlen(path);
    uint32_t t = begin_tag(rp, 0x81);
    for (int i = 0; i < MAX_FILES; i++)
    {
        if (!s_files[i].data)
            continue;
        const char *name = s_files[i].name;
        if (length && (strncmp(name, path, length) || name[length] != '/'))
            continue;
        const char *entry = name + (length ? length + 1 : 0), *slash = strchr(entry, '/');
        size_t entry_length = slash ? (size_t)(slash - entry) : strlen(entry);
        int listed = 0;  /* a directory is listed once, with its first file */
        for (int j = 0; j < i && slash; j++)
            listed |= s_files[j].data && !strncmp(s_files[j].name, name, (size_t)(slash - name) + 1);
        if (listed)
            continue;
        char text[256];
        memcpy(text, entry, entry_length);
        text[entry_length] = 0;
        uint32_t o = begin_tag(rp, 0x82);
        put_string_tag(rp, 2, text);
        uint32_t a = begin_tag(rp, 3);
        put_u32(rp, 0);
        put_u32(rp, 0);
        put_u32(rp, 0);
        put_u32(rp, slash ? 0 : s_files[i].size);
        put_u32(rp, slash ? 2 : 0);
        end_tag(rp, a);
        end_tag(rp, o);
    }
    end_tag(rp, t);
}

/* File 8/14: a file is deleted (tag 1 its name); "no object" where there is none. */
static void file_delete(const request *rq, reply *rp)
{
    char name[256];
    get_string(find_tag(rq->content, 1), name, sizeof name);
    file_t *f = find_file(name);
    if (f)
    {
        free(f->data);
        memset(f, 0, sizeof *f);
    }
    put_u16_tag(rp, TAG_ERROR, f ? E_OK : E_NO_OBJECT);
}

/* File 8/15 and 8/18: a file, or a directory with the files below it, is renamed (the old name, then the new
 * one: tag 1 for a file, tag 11 for a directory); "no object" where there is none or the new name is taken. */
static void file_rename(const request *rq, reply *rp)
{
    char names[2][256] = { "", "" }, rest[256];
    span s = rq->content, content;
    uint32_t id;
    for (int k = 0; k < 2 && next_tag(&s, &id, &content);)
        if (id == (rq->cmd == 15 ? 1u : 11u))
            get_string(content, names[k++], sizeof names[0]);
    const char *from = names[0], *to = names[1];
    while (*from == '/')
        from++;
    while (*to == '/')
        to++;
    size_t length = strlen(from);
    int renamed = 0, taken = !*to || find_file(to);
    for (int i = 0; i < MAX_FILES && length && !taken; i++)
    {
        char *name = s_files[i].name;
        if (!s_files[i].data || strncmp(name, from, length) || (name[length] && name[length] != '/'))
            continue;
        snprintf(rest, sizeof rest, "%s", name + length);
        snprintf(name, sizeof s_files[i].name, "%s%s", to, rest);
        renamed = 1;
    }
    put_u16_tag(rp, TAG_ERROR, renamed ? E_OK : E_NO_OBJECT);
}

/* ---- The trace manager (service group 15): packets of traced variables, kept in memory on the device.
 * A packet is created (its name, application, task, rate, buffer size, flags, trigger and condition),
 * gets its variables and is completed; started, each cycle of its running application (the stand-in
 * counts each request it answers as one cycle of the running applications) takes, every n-th cycle,
 * one sample of the variables' values from the application's data areas into the packet's buffer
 * (the oldest dropped where it is full), stamped by the device's clock in ms (µs with the packet flag 4),
 * rising by at least one from sample to sample. The stand-in evaluates no trigger or condition:
 * a started packet records, its trigger waits. The tags are those of 153's ServiceConstants.cs. */

enum
{
    TT_AREA_NO = 1, TT_CONTENT_TYPE = 2, TT_DATA_SIZE = 3, TT_ENTRIES_REMAINING = 4, TT_ERROR = 5,
    TT_LAST_READ_STAMP = 10, TT_LITERAL = 12, TT_OFFSET = 18, TT_PACKET_APP = 19, TT_PACKET_COMMENT = 20,
    TT_PACKET_CYCLE = 21, TT_PACKET_FLAGS = 22, TT_PACKET_HANDLE = 23, TT_PACKET_NAME = 24, TT_PACKET_SIZE = 25,
    TT_PACKET_START_STAMP = 26, TT_PACKET_STATE = 27, TT_PACKET_TASK = 29, TT_POST_TRIGGER_SAMPLES = 31,
    TT_TRIGGER_EDGE = 34, TT_TRIGGER_FLAGS = 35, TT_TRIGGER_POS = 36, TT_TRIGGER_STATE = 37, TT_VAR_ADDRESS = 40,
    TT_VAR_ADDRESS_FLAGS = 41, TT_VAR_ADDRESS_NAME = 42, TT_VAR_HANDLE = 43, TT_VARIABLE_BUFFER = 44,
    TT_GRAPH_COLOR = 45, TT_GRAPH_TYPE = 46, TT_MAX_COLOR = 47, TT_MAX_VALUE = 48, TT_MAX_WARNING = 49,
    TT_MIN_COLOR = 50, TT_MIN_VALUE = 51, TT_MIN_WARNING = 52, TT_Y_AXIS = 100,
    TT_PACKET_CONDITION = 129, TT_TRACE_VARIABLE = 130, TT_TRIGGER_VAR = 131, TT_VARIABLE_TRIGGER = 132,
    TT_LIST_PACKET = 133, TT_TRACE_STATUS = 134
};

/* The address flags that 153 tells apart (stubs/Core/Online AddressFlags); the packet flag of µs stamps. */
enum { AF_ABSOLUTE = 1, AF_DIRECT = 2, AF_AREA_EXT = 16, PF_TIMESTAMP_US = 4 };
/* The packet states (not created, created, running, stopped), trigger states (idle, waiting), errors. */
enum { PS_CREATED = 1, PS_RUNNING = 2, PS_STOPPED = 3, TS_IDLE = 0, TS_ACTIVE = 1 };
enum { E_NOT_INITIALIZED = 3, E_INVALID_HANDLE = 20, E_ENTRIES_REMAINING = 27 };

#define MAX_PACKETS 8
#define MAX_TRACE_VARS 16
#define MAX_TRACE_ENTRIES 100000
#define TRACE_REPLY_BYTES 32768   /* the samples of one read reply, the rest follows on request */

typedef struct
{
    char name[128];
    uint32_t flags, address, offset, type, size;
    uint16_t area;
} trace_info;

typedef struct
{
    trace_info info;
    int32_t handle, graph_type, graph_color, min_color, max_color;
    uint32_t min_value, max_value;
    uint8_t min_warning, max_warning, y_axis;
} trace_var;

typedef struct
{
    int32_t handle;            /* 0 where the slot is free */
    char name[128], comment[128], app[64], task[64];
    uint32_t every, entries, flags, state, trigger_state, cycles;
    int has_trigger, has_condition, complete;
    uint8_t edge, position, literal[16];
    uint32_t literal_size, post_samples, trigger_flags;
    trace_info trigger, condition;
    int nvars;
    trace_var vars[MAX_TRACE_VARS];
    uint32_t sample_size, count, first, last_stamp;   /* the ring of samples: stamp, then each value */
    uint8_t *samples;
} trace_packet;

static trace_packet s_packets[MAX_PACKETS];
static int32_t s_next_packet = 1;

static trace_packet *find_packet(int32_t handle)
{
    for (int i = 0; i < MAX_PACKETS; i++)
        if (handle && s_packets[i].handle == handle)
            return &s_packets[i];
    return NULL;
}

static trace_packet *find_packet_name(const char *name)
{
    for (int i = 0; i < MAX_PACKETS; i++)
        if (s_packets[i].handle && !strcmp(s_packets[i].name, name))
            return &s_packets[i];
    return NULL;
}

/* The packet of the request's handle tag. */
static trace_packet *request_packet(const request *rq)
{
    span handle = find_tag(rq->content, TT_PACKET_HANDLE);
    return handle.p ? find_packet((int32_t)get_u32(&handle)) : NULL;
}

/* The bytes of a data tag, at most size of them. */
static uint32_t get_bytes(span s, uint8_t *bytes, uint32_t size)
{
    uint32_t n = (uint32_t)(s.end - s.p) < size ? (uint32_t)(s.end - s.p) : size;
    memcpy(bytes, s.p, n);
    return n;
}

/* The address and name of a variable as 153's AddVariableInfo writes them. */
static void get_trace_info(span s, trace_info *info)
{
    uint32_t id;
    span content;
    memset(info, 0, sizeof *info);
    while (next_tag(&s, &id, &content))
        switch (id)
        {
        case TT_VAR_ADDRESS_FLAGS: info->flags = get_u32(&content); break;
        case TT_AREA_NO: info->area = (uint16_t)get_number(&content, 2, 1); break;
        case TT_OFFSET: info->offset = get_u32(&content); break;
        case TT_VAR_ADDRESS: info->address = get_u32(&content); break;
        case TT_VAR_ADDRESS_NAME: get_string(content, info->name, sizeof info->name); break;
        case TT_CONTENT_TYPE: info->type = get_u32(&content); break;
        case TT_DATA_SIZE: info->size = get_u32(&content); break;
        }
}

static void put_u8_tag(reply *r, uint32_t id, uint8_t v)
{
    uint32_t t = begin_tag(r, id);
    put(r, &v, 1);
    end_tag(r, t);
}

/* The address and name of a variable as 153's ReadVariableInfo and ReadVariable read them. */
static void put_trace_info(reply *rp, const trace_info *info)
{
    put_u32_tag(rp, TT_VAR_ADDRESS_FLAGS, info->flags);
    if ((info->flags & AF_DIRECT) && (info->flags & AF_AREA_EXT))
    {
        put_u16_tag(rp, TT_AREA_NO, info->area);
        put_u32_tag(rp, TT_OFFSET, info->offset);
    }
    else if (info->flags == AF_ABSOLUTE)
        put_u32_tag(rp, TT_VAR_ADDRESS, info->address);
    put_string_tag(rp, TT_VAR_ADDRESS_NAME, info->name);
    put_u32_tag(rp, TT_CONTENT_TYPE, info->type);
    put_u32_tag(rp, TT_DATA_SIZE, info->size);
}

/* The bytes of a variable in its packet's application, NULL where it has no area and offset there. */
static uint8_t *trace_bytes(const trace_packet *packet, const trace_info *info)
{
    app_t *app = find_app(packet->app);
    if (!app || !(info->flags & AF_DIRECT) || !(info->flags & AF_AREA_EXT) || !info->size || info->size > 8)
        return NULL;
    return app_bytes(app, info->area, info->offset, info->size);
}

static uint32_t trace_clock(const trace_packet *packet)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    if (packet->flags & PF_TIMESTAMP_US)
        return (uint32_t)((uint64_t)now.tv_sec * 1000000u + (uint64_t)now.tv_nsec / 1000u);
    return (uint32_t)((uint64_t)now.tv_sec * 1000u + (uint64_t)now.tv_nsec / 1000000u);
}

/* One cycle of the running applications: each started packet of one takes its n-th cycle's sample. */
static void trace_cycle(void)
{
    for (int i = 0; i < MAX_PACKETS; i++)
    {
        trace_packet *packet = &s_packets[i];
        app_t *app = packet->handle && packet->state == PS_RUNNING ? find_app(packet->app) : NULL;
        if (!app || app->state != APP_RUN || !packet->samples || ++packet->cycles % packet->every)
            continue;
        if (packet->count == packet->entries)
        {
            packet->first = (packet->first + 1) % packet->entries;
            packet->count--;
        }
        uint8_t *sample = packet->samples + (size_t)((packet->first + packet->count++) % packet->entries) * packet->sample_size;
        uint32_t stamp = trace_clock(packet);
        if (packet->count > 1 && stamp <= packet->last_stamp)
            stamp = packet->last_stamp + 1;
        packet->last_stamp = stamp;
        memcpy(sample, &stamp, 4);
        uint8_t *value = sample + 4;
        for (int v = 0; v < packet->nvars; v++)
        {
            const uint8_t *bytes = trace_bytes(packet, &packet->vars[v].info);
            if (bytes)
                memcpy(value, bytes, packet->vars[v].info.size);
            value += packet->vars[v].info.size;
        }
    }
}

/* Trace 15/2: creates a packet (its name must be new, its application on the device): the handle. */
static void trace_create(const request *rq, reply *rp)
{
    trace_packet p;
    memset(&p, 0, sizeof p);
    uint32_t id;
    span s = rq->content, content;
    while (next_tag(&s, &id, &content))
        switch (id)
        {
        case TT_PACKET_NAME: get_string(content, p.name, sizeof p.name); break;
        case TT_PACKET_COMMENT: get_string(content, p.comment, sizeof p.comment); break;
        case TT_PACKET_APP: get_string(content, p.app, sizeof p.app); break;
        case TT_PACKET_TASK: get_string(content, p.task, sizeof p.task); break;
        case TT_PACKET_CYCLE: p.every = get_u32(&content); break;
        case TT_PACKET_SIZE: p.entries = get_u32(&content); break;
        case TT_PACKET_FLAGS: p.flags = get_u32(&content); break;
        case TT_PACKET_CONDITION:
            p.has_condition = 1;
            get_trace_info(content, &p.condition);
            break;
        case TT_VARIABLE_TRIGGER:
        {
            uint32_t tid;
            span tcontent;
            p.has_trigger = 1;
            while (next_tag(&content, &tid, &tcontent))
                switch (tid)
                {
                case TT_LITERAL: p.literal_size = get_bytes(tcontent, p.literal, sizeof p.literal); break;
                case TT_TRIGGER_EDGE: p.edge = (uint8_t)get_number(&tcontent, 1, 1); break;
                case TT_TRIGGER_POS: p.position = (uint8_t)get_number(&tcontent, 1, 1); break;
                case TT_POST_TRIGGER_SAMPLES: p.post_samples = get_u32(&tcontent); break;
                case TT_TRIGGER_FLAGS: p.trigger_flags = get_u32(&tcontent); break;
                case TT_TRIGGER_VAR: get_trace_info(tcontent, &p.trigger); break;
                }
            break;
        }
        }
    trace_packet *slot = NULL;
    for (int i = 0; i < MAX_PACKETS && !slot; i++)
        if (!s_packets[i].handle)
            slot = &s_packets[i];
    uint16_t error = E_OK;
    if (!p.name[0] || !p.entries || p.entries > MAX_TRACE_ENTRIES)
        error = E_PARAMETER;
    else if (find_packet_name(p.name))
        error = E_DUPLICATE;
    else if (!find_app(p.app))
        error = E_NO_OBJECT;
    else if (!slot)
        error = E_FAILED;
    put_u16_tag(rp, TT_ERROR, error);
    if (error != E_OK)
        return;
    p.handle = s_next_packet++;
    p.every = p.every ? p.every : 1;
    *slot = p;
    put_u32_tag(rp, TT_PACKET_HANDLE, (uint32_t)p.handle);
}

/* Trace 15/13: adds a variable (its address an area and offset of the packet's application) to a
 * packet not yet complete: the variable's handle. */
static void trace_add(const request *rq, reply *rp)
{
    trace_packet *packet = request_packet(rq);
    trace_var var;
    memset(&var, 0, sizeof var);
    span s = find_tag(rq->content, TT_TRACE_VARIABLE), content;
    get_trace_info(s, &var.info);
    uint32_t id;
    while (next_tag(&s, &id, &content))
        switch (id)
        {
        case TT_GRAPH_TYPE: var.graph_type = (int32_t)get_u32(&content); break;
        case TT_GRAPH_COLOR: var.graph_color = (int32_t)get_u32(&content); break;
        case TT_MIN_WARNING: var.min_warning = (uint8_t)get_number(&content, 1, 1); break;
        case TT_MAX_WARNING: var.max_warning = (uint8_t)get_number(&content, 1, 1); break;
        case TT_Y_AXIS: var.y_axis = (uint8_t)get_number(&content, 1, 1); break;
        case TT_MIN_VALUE: var.min_value = get_u32(&content); break;
        case TT_MIN_COLOR: var.min_color = (int32_t)get_u32(&content); break;
        case TT_MAX_VALUE: var.max_value = get_u32(&content); break;
        case TT_MAX_COLOR: var.max_color = (int32_t)get_u32(&content); break;
        }
    uint16_t error = E_OK;
    if (!packet)
        error = E_INVALID_HANDLE;
    else if (packet->complete || packet->nvars == MAX_TRACE_VARS)
        error = E_FAILED;
    else if (!trace_bytes(packet, &var.info))
        error = E_NOT_SUPPORTED;
    if (error != E_OK)
    {
        put_u16_tag(rp, TT_ERROR, error);
        return;
    }
    var.handle = packet->nvars + 1;
    packet->vars[packet->nvars++] = var;
    put_u32_tag(rp, TT_VAR_HANDLE, (uint32_t)var.handle);
}

/* Trace 15/4: completes a packet: its buffer of samples is made, it is ready to start. */
static void trace_complete(const request *rq, reply *rp)
{
    trace_packet *packet = request_packet(rq);
    uint16_t error = packet ? E_OK : E_INVALID_HANDLE;
    if (packet && !packet->complete)
    {
        packet->sample_size = 4;
        for (int v = 0; v < packet->nvars; v++)
            packet->sample_size += packet->vars[v].info.size;
        packet->samples = malloc((size_t)packet->entries * packet->sample_size);
        if (!packet->samples)
            error = E_FAILED;
        packet->complete = packet->samples != NULL;
        packet->state = PS_CREATED;
    }
    put_u16_tag(rp, TT_ERROR, error);
}

/* Trace 15/10, 15/11: starts and stops a complete packet; 15/16 resets its trigger: it waits anew, its
 * samples dropped. */
static void trace_set_state(const request *rq, reply *rp)
{
    trace_packet *packet = request_packet(rq);
    uint16_t error = !packet ? E_INVALID_HANDLE : !packet->complete ? E_NOT_INITIALIZED : E_OK;
    if (error == E_OK && rq->cmd == 16)
        packet->count = packet->first = 0;
    else if (error == E_OK)
        packet->state = rq->cmd == 10 ? PS_RUNNING : PS_STOPPED;
    if (error == E_OK)
        packet->trigger_state = packet->state == PS_RUNNING ? TS_ACTIVE : TS_IDLE;
    put_u16_tag(rp, TT_ERROR, error);
}

/* Trace 15/3: deletes a packet with its samples. */
static void trace_delete(const request *rq, reply *rp)
{
    trace_packet *packet = request_packet(rq);
    if (packet)
    {
        free(packet->samples);
        memset(packet, 0, sizeof *packet);
    }
    put_u16_tag(rp, TT_ERROR, packet ? E_OK : E_INVALID_HANDLE);
}

/* Trace 15/1: the names of the packets, each in a node of its own. */
static void trace_list(const request *rq, reply *rp)
{
    (void)rq;
    for (int i = 0; i < MAX_PACKETS; i++)
        if (s_packets[i].handle)
        {
            uint32_t t = begin_tag(rp, TT_LIST_PACKET);
            put_string_tag(rp, TT_PACKET_NAME, s_packets[i].name);
            end_tag(rp, t);
        }
}

/* Trace 15/5: the handle of the packet of the name; 15/6 closes it again (the handle stays valid). */
static void trace_open(const request *rq, reply *rp)
{
    char name[128];
    get_string(find_tag(rq->content, TT_PACKET_NAME), name, sizeof name);
    trace_packet *packet = find_packet_name(name);
    if (packet)
        put_u32_tag(rp, TT_PACKET_HANDLE, (uint32_t)packet->handle);
    put_u16_tag(rp, TT_ERROR, packet ? E_OK : E_NO_OBJECT);
}

static void trace_close(const request *rq, reply *rp)
{
    put_u16_tag(rp, TT_ERROR, request_packet(rq) ? E_OK : E_INVALID_HANDLE);
}

/* Trace 15/9: the configuration of a packet as it was created, with its variables (153 takes an error
 * tag as the end of the reply, so there is one only where the packet is unknown). */
static void trace_get_config(const request *rq, reply *rp)
{
    trace_packet *packet = request_packet(rq);
    if (!packet)
    {
        put_u16_tag(rp, TT_ERROR, E_INVALID_HANDLE);
        return;
    }
    put_string_tag(rp, TT_PACKET_NAME, packet->name);
    put_string_tag(rp, TT_PACKET_APP, packet->app);
    put_string_tag(rp, TT_PACKET_TASK, packet->task);
    put_string_tag(rp, TT_PACKET_COMMENT, packet->comment);
    put_u32_tag(rp, TT_PACKET_CYCLE, packet->every);
    put_u32_tag(rp, TT_PACKET_SIZE, packet->entries);
    put_u32_tag(rp, TT_PACKET_FLAGS, packet->flags);
    if (packet->has_trigger)
    {
        uint32_t t = begin_tag(rp, TT_VARIABLE_TRIGGER);
        if (packet->literal_size)
        {
            uint32_t l = begin_tag(rp, TT_LITERAL);
            put(rp, packet->literal, packet->literal_size);
            end_tag(rp, l);
        }
        put_u8_tag(rp, TT_TRIGGER_EDGE, packet->edge);
        put_u8_tag(rp, TT_TRIGGER_POS, packet->position);
        put_u32_tag(rp, TT_POST_TRIGGER_SAMPLES, packet->post_samples);
        put_u32_tag(rp, TT_TRIGGER_FLAGS, packet->trigger_flags);
        uint32_t v = begin_tag(rp, TT_TRIGGER_VAR);
        put_trace_info(rp, &packet->trigger);
        end_tag(rp, v);
        end_tag(rp, t);
    }
    if (packet->has_condition)
    {
        uint32_t c = begin_tag(rp, TT_PACKET_CONDITION);
        put_trace_info(rp, &packet->condition);
        end_tag(rp, c);
    }
    for (int i = 0; i < packet->nvars; i++)
    {
        const trace_var *var = &packet->vars[i];
        uint32_t t = begin_tag(rp, TT_TRACE_VARIABLE);
        put_u32_tag(rp, TT_VAR_HANDLE, (uint32_t)var->handle);
        put_trace_info(rp, &var->info);
        put_u32_tag(rp, TT_GRAPH_TYPE, (uint32_t)var->graph_type);
        put_u32_tag(rp, TT_GRAPH_COLOR, (uint32_t)var->graph_color);
        put_u8_tag(rp, TT_MIN_WARNING, var->min_warning);
        put_u32_tag(rp, TT_MIN_VALUE, var->min_value);
        put_u32_tag(rp, TT_MIN_COLOR, (uint32_t)var->min_color);
        put_u8_tag(rp, TT_MAX_WARNING, var->max_warning);
        put_u32_tag(rp, TT_MAX_VALUE, var->max_value);
        put_u32_tag(rp, TT_MAX_COLOR, (uint32_t)var->max_color);
        put_u8_tag(rp, TT_Y_AXIS, var->y_axis);
        end_tag(rp, t);
    }
}

/* Trace 15/7: the state of a packet and its samples from the start stamp on (after the last stamp read
 * where the request goes on with one), for each variable its handle and its buffer (each sample's stamp
 * and value); where they don't fit into one reply, the entries remaining tag asks for the rest. */
static void trace_read(const request *rq, reply *rp)
{
    trace_packet *packet = request_packet(rq);
    if (!packet || !packet->complete)
    {
        put_u16_tag(rp, TT_ERROR, packet ? E_NOT_INITIALIZED : E_INVALID_HANDLE);
        return;
    }
    span start_tag = find_tag(rq->content, TT_PACKET_START_STAMP), last_tag = find_tag(rq->content, TT_LAST_READ_STAMP);
    uint32_t start = start_tag.p ? get_u32(&start_tag) : 0;
    if (last_tag.p)
    {
        uint32_t last = get_u32(&last_tag);
        start = last + 1 > start ? last + 1 : start;
    }
    uint32_t first = 0, n = 0, room = TRACE_REPLY_BYTES / packet->sample_size;
    while (first < packet->count)
    {
        uint32_t stamp;
        memcpy(&stamp, packet->samples + (size_t)((packet->first + first) % packet->entries) * packet->sample_size, 4);
        if (stamp >= start)
            break;
        first++;
    }
    n = packet->count - first < room ? packet->count - first : room;
    uint32_t t = begin_tag(rp, TT_TRACE_STATUS);
    put_u32_tag(rp, TT_PACKET_STATE, packet->state);
    put_u32_tag(rp, TT_TRIGGER_STATE, packet->trigger_state);
    end_tag(rp, t);
    uint32_t offset = 4;
    for (int v = 0; v < packet->nvars; v++)
    {
        put_u32_tag(rp, TT_VAR_HANDLE, (uint32_t)packet->vars[v].handle);
        uint32_t b = begin_tag(rp, TT_VARIABLE_BUFFER);
        for (uint32_t i = first; i < first + n; i++)
        {
            const uint8_t *sample = packet->samples + (size_t)((packet->first + i) % packet->entries) * packet->sample_size;
            put(rp, sample, 4);
            put(rp, sample + offset, packet->vars[v].info.size);
        }
        end_tag(rp, b);
        offset += packet->vars[v].info.size;
    }
    if (packet->nvars && first + n < packet->count)
        put_u16_tag(rp, TT_ENTRIES_REMAINING, E_ENTRIES_REMAINING);
}

/* ---- Fieldbus services of the FDT communication manager (group 23, command 2; the stand-in
 * stubs/FdtCommunicationManager): an IO mapping tag (129) holding the service key (tag 1: module type,
 * module instance, invoke id, service type) and the fieldbus part's request (tag 3); the reply's IO mapping
 * tag holds the invoke id (tag 2) and the fieldbus part's reply (tag 4). The device has one CAN bus
 * (module type 15, network 0) with one plain CANopen node (node ID 1): its object dictionary kept in
 * memory, answering SDO upload and download (part 032's CANopenOnlineService layout: service type, node
 * id, COB-IDs, command, index, subindex, total size, packet offset, packet size, packet) and the NMT
 * commands (start: operational, stop: stopped, pre-operational; reset node sets all objects back, reset
 * communication those of 16#1000..16#1FFF; both end pre-operational). A stopped node or another node ID
 * does not answer an SDO: the manager reports the SDO timeout. The node has no emergencies: a read of
 * one stays busy. */

enum { CANOPEN_MODULE_TYPE = 15, CANOPEN_NODE_ID = 1 };
enum { NMT_PREOPERATIONAL = 0x7F, NMT_OPERATIONAL = 0x05, NMT_STOPPED = 0x04 };
enum { SDO_READ = 0, SDO_WRITE = 1, SDO_ABORT = 2, SDO_ERROR = 3, SDO_READ_RESPONSE = 4, SDO_WRITE_RESPONSE = 5, SDO_ABORT_RESPONSE = 6 };
enum { OD_R = 1, OD_W = 2, OD_RW = 3 };
#define E_MODULE_BUSY 10

typedef struct
{
    uint16_t index;
    uint8_t sub, size, access;
    uint32_t value, initial;
} canopen_object;

static canopen_object s_canopen_od[] = {
    { 0x1000, 0, 4, OD_R, 0x191, 0x191 },
    { 0x1001, 0, 1, OD_R, 0, 0 },
    { 0x1017, 0, 2, OD_RW, 0, 0 },
    { 0x1018, 0, 1, OD_R, 2, 2 },
    { 0x1018, 1, 4, OD_R, 0x340, 0x340 },
    { 0x1018, 2, 4, OD_R, 0x40, 0x40 },
    { 0x1400, 0, 1, OD_R, 2, 2 },
    { 0x1400, 1, 4, OD_RW, 0x200 + CANOPEN_NODE_ID, 0x200 + CANOPEN_NODE_ID },
    { 0x1400, 2, 1, OD_RW, 255, 255 },
    { 0x1800, 0, 1, OD_R, 2, 2 },
    { 0x1800, 1, 4, OD_RW, 0x180 + CANOPEN_NODE_ID, 0x180 + CANOPEN_NODE_ID },
    { 0x1800, 2, 1, OD_RW, 255, 255 },
    { 0x2000, 0, 1, OD_R, 1, 1 },
    { 0x2000, 1, 1, OD_R, 0, 0 },
    { 0x2100, 0, 1, OD_R, 1, 1 },
    { 0x2100, 1, 1, OD_RW, 0, 0 },
};

static uint8_t s_canopen_state = NMT_PREOPERATIONAL;

/* The SDO abort code of an access to index/sub (0 where the object takes it). */
static uint32_t canopen_find(uint16_t index, uint8_t sub, canopen_object **object)
{
    int index_found = 0;
    for (size_t i = 0; i < sizeof s_canopen_od / sizeof s_canopen_od[0]; i++)
        if (s_canopen_od[i].index == index)
        {
            index_found = 1;
            if (s_canopen_od[i].sub == sub)
            {
                *object = &s_canopen_od[i];
                return 0;
            }
        }
    return index_found ? 0x06090011 /* subindex does not exist */ : 0x06020000 /* object does not exist */;
}

static void canopen_reset(uint16_t first, uint16_t last)
{
    for (size_t i = 0; i < sizeof s_canopen_od / sizeof s_canopen_od[0]; i++)
        if (s_canopen_od[i].index >= first && s_canopen_od[i].index <= last)
            s_canopen_od[i].value = s_canopen_od[i].initial;
}

static void canopen_nmt(uint8_t command)
{
    switch (command)
    {
        case 0: s_canopen_state = NMT_OPERATIONAL; break;
        case 1: s_canopen_state = NMT_STOPPED; break;
        case 2: s_canopen_state = NMT_PREOPERATIONAL; break;
        case 3: canopen_reset(0x0000, 0xFFFF); s_canopen_state = NMT_PREOPERATIONAL; break;
        case 4: canopen_reset(0x1000, 0x1FFF); s_canopen_state = NMT_PREOPERATIONAL; break;
    }
}

/* An SDO request of the node: its reply (the value, the write's confirmation or an abort code). */
static void canopen_sdo(uint8_t node, span *s, reply *rp)
{
    get_number(s, 4, 1); /* transmit and receive COB-ID: the node's default SDO channel */
    uint8_t command = (uint8_t)get_number(s, 1, 1);
    uint16_t index = (uint16_t)get_number(s, 2, 1);
    uint8_t sub = (uint8_t)get_number(s, 1, 1);
    uint16_t total = (uint16_t)get_number(s, 2, 1), offset = (uint16_t)get_number(s, 2, 1);
    uint8_t packet_size = (uint8_t)get_number(s, 1, 1);
    uint8_t data[4] = { 0 };
    uint8_t response = command == SDO_READ ? SDO_READ_RESPONSE : command == SDO_WRITE ? SDO_WRITE_RESPONSE : SDO_ABORT_RESPONSE;
    uint32_t abort_code = 0, size = 0;
    canopen_object *object = NULL;
    if (node != CANOPEN_NODE_ID || s_canopen_state == NMT_STOPPED)
        abort_code = 0x05040000; /* SDO protocol timed out */
    else if (command == SDO_READ || command == SDO_WRITE)
        abort_code = canopen_find(index, sub, &object);
    if (!abort_code && command == SDO_READ)
    {
        if (!(object->access & OD_R))
            abort_code = 0x06010001; /* write only */
        else
            for (size = 0; size < object->size; size++)
                data[size] = (uint8_t)(object->value >> (8 * size));
    }
    else if (!abort_code && command == SDO_WRITE)
    {
        if (!(object->access & OD_W))
            abort_code = 0x06010002; /* read only */
        else if (total != object->size || offset != 0 || packet_size != total || (uint32_t)(s->end - s->p) < packet_size)
            abort_code = 0x06070010; /* length does not match */
        else
        {
            uint32_t value = 0;
            for (uint32_t i = 0; i < packet_size; i++)
                value |= (uint32_t)s->p[i] << (8 * i);
            object->value = value;
            size = total;
        }
    }
    if (abort_code)
    {
        response = SDO_ERROR;
        size = 4;
        for (int i = 0; i < 4; i++)
            data[i] = (uint8_t)(abort_code >> (8 * i));
    }
    put(rp, &response, 1);
    put_u16(rp, index);
    put(rp, &sub, 1);
    put_u16(rp, (uint16_t)(response == SDO_READ_RESPONSE || response == SDO_ERROR ? size : total));
    put_u16(rp, 0);
    uint8_t n = (uint8_t)(response == SDO_READ_RESPONSE || response == SDO_ERROR ? size : 0);
    put(rp, &n, 1);
    put(rp, data, n);
}

/* Group 23/2: a fieldbus service for a master module of the device. */
static void fdt_service(const request *rq, reply *rp)
{
    span mapping = find_tag(rq->content, 129), key = find_tag(mapping, 1), body = find_tag(mapping, 3);
    uint32_t module_type = get_u32(&key), module_instance = get_u32(&key);
    uint8_t invoke_id[16] = { 0 };
    for (int i = 0; i < 16 && key.p < key.end; i++)
        invoke_id[i] = *key.p++;
    uint8_t service = (uint8_t)get_number(&body, 1, 1), node = (uint8_t)get_number(&body, 1, 1);
    if (module_type != CANOPEN_MODULE_TYPE || (module_instance & 0x3F) != 0 || !body.p)
    {
        put_u16_tag(rp, TAG_ERROR, E_NO_OBJECT);
        return;
    }
    if (service == 1) /* emergency read: the node has none */
    {
        put_u16_tag(rp, TAG_ERROR, E_MODULE_BUSY);
        return;
    }
    if (service != 0 && service != 2)
    {
        put_u16_tag(rp, TAG_ERROR, E_NOT_SUPPORTED);
        return;
    }
    uint32_t t = begin_tag(rp, 129);
    uint32_t r = begin_tag(rp, 2);
    put(rp, invoke_id, 16);
    end_tag(rp, r);
    r = begin_tag(rp, 4);
    put(rp, &service, 1);
    put(rp, &node, 1);
    if (service == 0)
    {
        if (node == CANOPEN_NODE_ID || node == 0)
            canopen_nmt((uint8_t)get_number(&body, 1, 1));
    }
    else
        canopen_sdo(node, &body, rp);
    end_tag(rp, r);
    end_tag(rp, t);
}

/* ---- EtherCAT (part 157): the device has one EtherCAT master (module type 64, instance 0) with one plain
 * stand-in slave (that of tests' Data/EtherCAT/Part157Slave.xml: vendor 16#157, product 16#1234, revision
 * 16#00010002; auto-increment position 0, station address 1001, the first address the master's auto
 * configuration gives) and its CoE object dictionary kept in memory, read-only. The scan of the master
 * (group 11, command 1: a list tag 0x81 holding the root tag 4: module type, module instance) answers one
 * list tag 0x81 a slave: its connector (tag 2: module type 65) and its parameters (tag 3: id, length in bits,
 * type, value): vendor, product, revision, the type name as the EtherCAT converter names the slave's
 * description ("<vendor>_<product><revision>", hex), station alias, auto-increment address and port status.
 * The EtherCAT services (group 23, command 1; part 157's ETCServices): an IO mapping tag (129) holding the
 * instance key (tag 1: module instance, slave address, reference number, service type) and the mailbox
 * request (tag 3); the reply's IO mapping tag holds the reference number (tag 2) and the mailbox reply
 * (tag 4). The slave answers the CoE SDO upload (service type 4, part 157's ETCCoERequestResponse layout:
 * command, spare, index, subindex, spare, complete size, packet offset, packet size, packet) in packets of
 * at most 255 bytes; a download, a missing object or another address gets the SDO error with its abort
 * code. */

enum { ETC_MASTER_TYPE = 64, ETC_SLAVE_TYPE = 65, ETC_SLAVE_ADDRESS = 1001, ETC_SERVICE_COE = 4 };
enum { ETC_VENDOR = 0x157, ETC_PRODUCT = 0x1234, ETC_REVISION = 0x00010002 };
enum { ETC_SDO_READ = 1, ETC_SDO_WRITE = 2, ETC_SDO_READ_RESPONSE = 3, ETC_SDO_ERROR = 5 };
enum { SCAN_TYPE_WORD = 3, SCAN_TYPE_UINT = 11, SCAN_TYPE_UDINT = 12, SCAN_TYPE_STRING = 16 };

typedef struct
{
    uint16_t index;
    uint8_t sub, size;
    const uint8_t *data;
} etc_object;

static const uint8_t s_etc_u8_4[] = { 4 };
static const uint8_t s_etc_vendor[] = { ETC_VENDOR & 0xFF, ETC_VENDOR >> 8, 0, 0 };
static const uint8_t s_etc_product[] = { ETC_PRODUCT & 0xFF, ETC_PRODUCT >> 8, 0, 0 };
static const uint8_t s_etc_revision[] = { ETC_REVISION & 0xFF, (ETC_REVISION >> 8) & 0xFF, (ETC_REVISION >> 16) & 0xFF, ETC_REVISION >> 24 };
static const uint8_t s_etc_device_type[] = { 0x89, 0x13, 0, 0 };
static const uint8_t s_etc_in1[] = { 0, 0 };

static const etc_object s_etc_od[] = {
    { 0x1000, 0, 4, s_etc_device_type },
    { 0x1008, 0, 20, (const uint8_t *)"TS1234 Test IO Slave" },
    { 0x1018, 0, 1, s_etc_u8_4 },
    { 0x1018, 1, 4, s_etc_vendor },
    { 0x1018, 2, 4, s_etc_product },
    { 0x1018, 3, 4, s_etc_revision },
    { 0x6000, 1, 2, s_etc_in1 },
};

/* One scan parameter: id, length in bits, type, value (numbers low byte first, as 097 reads them). */
static void etc_scan_parameter(reply *rp, int32_t id, uint16_t type, const void *value, uint16_t size)
{
    uint32_t t = begin_tag(rp, 3);
    put_u32(rp, (uint32_t)id);
    put_u16(rp, (uint16_t)(size * 8));
    put_u16(rp, type);
    put(rp, value, size);
    end_tag(rp, t);
}

/* The number in hex digits, at least min_digits (0: no leading zeros); the count of digits written. */
static int etc_hex(char *text, uint32_t value, int min_digits)
{
    int n = 0;
    for (uint32_t v = value; v || n < min_digits || n == 0; v >>= 4)
        n++;
    for (int i = n - 1; i >= 0; i--, value >>= 4)
        text[i] = "0123456789ABCDEF"[value & 15];
    return n;
}

/* Group 11/1: the scan of a master module's bus. */
static void etc_scan(const request *rq, reply *rp)
{
    span root = find_tag(find_tag(rq->content, 0x81), 4);
    uint16_t module_type = (uint16_t)get_number(&root, 2, 1);
    uint32_t module_instance = get_u32(&root);
    if (module_type != ETC_MASTER_TYPE || module_instance != 0 || !root.p)
    {
        put_u16_tag(rp, TAG_ERROR, E_NO_OBJECT);
        return;
    }
    put_u16_tag(rp, 1, E_OK);
    uint32_t t = begin_tag(rp, 0x81);
    uint32_t c = begin_tag(rp, 2);
    put_u16(rp, ETC_SLAVE_TYPE);
    put_u16(rp, 0);
    end_tag(rp, c);
    uint32_t vendor = ETC_VENDOR, product = ETC_PRODUCT, revision = ETC_REVISION;
    char name[32];
    int n = etc_hex(name, vendor, 0);
    name[n++] = '_';
    n += etc_hex(name + n, product, 8);
    n += etc_hex(name + n, revision, 8);
    name[n] = 0;
    uint16_t alias = 0, auto_increment = 0, port_status = 0x5600; /* port 0 open towards the master, ports 1..3 closed */
    etc_scan_parameter(rp, 1, SCAN_TYPE_UDINT, &vendor, 4);
    etc_scan_parameter(rp, 2, SCAN_TYPE_UDINT, &product, 4);
    etc_scan_parameter(rp, 3, SCAN_TYPE_UDINT, &revision, 4);
    etc_scan_parameter(rp, 4, SCAN_TYPE_STRING, name, (uint16_t)(n + 1));
    etc_scan_parameter(rp, 0x100058, SCAN_TYPE_WORD, &alias, 2);
    etc_scan_parameter(rp, 0x100001, SCAN_TYPE_UINT, &auto_increment, 2);
    etc_scan_parameter(rp, 0x100050, SCAN_TYPE_WORD, &port_status, 2);
    end_tag(rp, t);
}

/* A CoE SDO request of the slave at the address: its reply (a packet of the object's value, or the abort code). */
static void etc_coe(uint16_t address, span *s, reply *rp)
{
    uint8_t command = (uint8_t)get_number(s, 1, 1);
    get_number(s, 1, 1);
    uint16_t index = (uint16_t)get_number(s, 2, 1);
    uint8_t sub = (uint8_t)get_number(s, 1, 1);
    get_number(s, 1, 1);
    get_number(s, 2, 1);
    uint16_t offset = (uint16_t)get_number(s, 2, 1);
    const etc_object *object = NULL;
    uint32_t abort_code = 0;
    int index_found = 0;
    for (size_t i = 0; i < sizeof s_etc_od / sizeof s_etc_od[0]; i++)
        if (s_etc_od[i].index == index)
        {
            index_found = 1;
            if (s_etc_od[i].sub == sub)
                object = &s_etc_od[i];
        }
    if (address != ETC_SLAVE_ADDRESS)
        abort_code = 0x05040000; /* SDO protocol timed out */
    else if (!object)
        abort_code = index_found ? 0x06090011 /* subindex does not exist */ : 0x06020000 /* object does not exist */;
    else if (command == ETC_SDO_WRITE)
        abort_code = 0x06010002; /* read only */
    else if (command != ETC_SDO_READ || offset > object->size)
        abort_code = 0x05040001; /* command specifier not valid */
    uint8_t response = abort_code ? ETC_SDO_ERROR : ETC_SDO_READ_RESPONSE, spare = 0;
    uint8_t abort_bytes[4] = { (uint8_t)abort_code, (uint8_t)(abort_code >> 8), (uint8_t)(abort_code >> 16), (uint8_t)(abort_code >> 24) };
    uint16_t size = abort_code ? 4 : object->size;
    uint8_t packet = (uint8_t)(abort_code ? 4 : (size - offset > 255 ? 255 : size - offset));
    put(rp, &response, 1);
    put(rp, &spare, 1);
    put_u16(rp, index);
    put(rp, &sub, 1);
    put(rp, &spare, 1);
    put_u16(rp, size);
    put_u16(rp, abort_code ? 0 : offset);
    put(rp, &packet, 1);
    put(rp, abort_code ? abort_bytes : object->data + offset, packet);
}

/* Group 23/1: an EtherCAT service for the master module of the device. */
static void etc_service(const request *rq, reply *rp)
{
    span mapping = find_tag(rq->content, 129), key = find_tag(mapping, 1), body = find_tag(mapping, 3);
    uint32_t module_instance = get_u32(&key);
    uint16_t address = (uint16_t)get_number(&key, 2, 1);
    uint8_t reference[16] = { 0 };
    for (int i = 0; i < 16 && key.p < key.end; i++)
        reference[i] = *key.p++;
    uint8_t service = (uint8_t)get_number(&key, 1, 1);
    if (module_instance != 0 || !key.p || !body.p)
    {
        put_u16_tag(rp, TAG_ERROR, E_NO_OBJECT);
        return;
    }
    if (service != ETC_SERVICE_COE)
    {
        put_u16_tag(rp, TAG_ERROR, E_NOT_SUPPORTED);
        return;
    }
    uint32_t t = begin_tag(rp, 129);
    uint32_t r = begin_tag(rp, 2);
    put(rp, reference, 16);
    end_tag(rp, r);
    r = begin_tag(rp, 4);
    etc_coe(address, &body, rp);
    end_tag(rp, r);
    end_tag(rp, t);
}

/* ---- PROFINET IO (part 041): behind the device's PROFINET IO controller one plain stand-in IO device, station
 * "pn-station-1" at 192.168.0.2 (vendor 16#0041, device 16#0001), whose records are kept in memory: slot 0,
 * subslot 1, index 16#0100 (4 bytes, at first 12 34 56 78), which a write replaces. The PROFINET services
 * (group 25, command 1; part 041's ProfinetServices): a tag 0x81 holding the send header (tag 1: module
 * instance, slave address = the station's IP address, reference number, service type) and the request
 * (tag 3); the reply's tag 0x81 holds the reference number (tag 2) and the reply (tag 4). Record read (service
 * type 4; request API, slot, subslot, index, vendor, device, instance) and record write (5; API, length, slot,
 * subslot, index, data) answer the header Status, Cmd, Pnio, API, slot, subslot, index, AddVal1, AddVal2 (low
 * byte first), a read then the record's length (4 bytes, 2 spare) and its data. A station or record that is
 * not there gets the PNIO status "invalid index" (16#DE80B000 read, 16#DF80B000 write). */

enum { PN_SERVICE_READ = 4, PN_SERVICE_WRITE = 5, PN_STATION_IP = 0xC0A80002, PN_RECORD_MAX = 64 };

static struct
{
    uint16_t slot, subslot, index, length;
    uint8_t data[PN_RECORD_MAX];
} s_pn_records[] = { { 0, 1, 0x0100, 4, { 0x12, 0x34, 0x56, 0x78 } } };

static void pn_header(reply *rp, uint32_t pnio, uint32_t api, uint16_t slot, uint16_t subslot, uint16_t index)
{
    put_u32(rp, 0);
    put_u32(rp, 0);
    put_u32(rp, pnio);
    put_u32(rp, api);
    put_u16(rp, slot);
    put_u16(rp, subslot);
    put_u16(rp, index);
    put_u16(rp, 0);
    put_u16(rp, 0);
}

static void pnio_service(const request *rq, reply *rp)
{
    span service = find_tag(rq->content, 0x81), key = find_tag(service, 1), body = find_tag(service, 3);
    uint32_t module_instance = get_u32(&key), address = get_u32(&key);
    uint8_t reference[16] = { 0 };
    for (int i = 0; i < 16 && key.p < key.end; i++)
        reference[i] = *key.p++;
    uint8_t type = (uint8_t)get_number(&key, 1, 1);
    (void)module_instance;
    if (!key.p || !body.p)
    {
        put_u16_tag(rp, TAG_ERROR, E_NO_OBJECT);
        return;
    }
    if (type != PN_SERVICE_READ && type != PN_SERVICE_WRITE)
    {
        put_u16_tag(rp, TAG_ERROR, E_NOT_SUPPORTED);
        return;
    }
    uint32_t api = get_u32(&body), length = 0;
    if (type == PN_SERVICE_WRITE)
        length = get_u32(&body);
    uint16_t slot = (uint16_t)get_number(&body, 2, 1), subslot = (uint16_t)get_number(&body, 2, 1);
    uint16_t index = (uint16_t)get_number(&body, 2, 1);
    int found = -1;
    for (int i = 0; address == PN_STATION_IP && i < (int)(sizeof s_pn_records / sizeof s_pn_records[0]); i++)
        if (s_pn_records[i].slot == slot && s_pn_records[i].subslot == subslot && s_pn_records[i].index == index)
            found = i;
    if (found >= 0 && type == PN_SERVICE_WRITE && (length > PN_RECORD_MAX || length > (uint32_t)(body.end - body.p)))
        found = -1;
    uint32_t t = begin_tag(rp, 0x81);
    uint32_t r = begin_tag(rp, 2);
    put(rp, reference, 16);
    end_tag(rp, r);
    r = begin_tag(rp, 4);
    if (found < 0)
        pn_header(rp, type == PN_SERVICE_READ ? 0xDE80B000 : 0xDF80B000, api, slot, subslot, index);
    else if (type == PN_SERVICE_WRITE)
    {
        memcpy(s_pn_records[found].data, body.p, length);
        s_pn_records[found].length = (uint16_t)length;
        pn_header(rp, 0, api, slot, subslot, index);
    }
    else
    {
        pn_header(rp, 0, api, slot, subslot, index);
        put_u32(rp, s_pn_records[found].length);
        put_u16(rp, 0);
        put(rp, s_pn_records[found].data, s_pn_records[found].length);
    }
    end_tag(rp, r);
    end_tag(rp, t);
}

/* ---- PROFIBUS DP (part 069): behind the device one plain stand-in DP station (a slave of the GSD
 * Part069Slave.gsd, ident number 16#0690, in data exchange with its master at address 1, no error), whose
 * diagnosis (parameter 16#50100 of a DP slave module, type 33, of any instance) the device's parameter
 * monitoring reads: Status1..3, master address, ident number high and low, extended diagnosis length and
 * its 10 bytes (none set). A monitoring read (3/1) without an application header is one of the device's
 * parameters (tags 22: module type, instance, parameter id, byte offset, size, variable id); the others go
 * to the application's monitoring. */

enum { DP_SLAVE_TYPE = 33, DP_SLAVE_DIAG = 0x50100 };

static const uint8_t s_dp_diag[] = { 0x00, 0x0C, 0x00, 0x01, 0x06, 0x90, 0x0A, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0 };

/* The bytes of the device parameter that monitoring 2's byte code reads (parameter: module type, instance,
 * parameter id, byte offset; then read with its size): those of the DP station's diagnosis, NULL for another. */
static const uint8_t *parameter_bytes(span code, uint32_t *size)
{
    if (code.end - code.p < 22 || *code.p++ != OP_PARAMETER)
        return NULL;
    uint32_t module_type = get_number(&code, 4, 0);
    get_number(&code, 4, 0);
    uint32_t parameter = get_number(&code, 4, 0), offset = get_number(&code, 4, 0);
    if (*code.p++ != OP_READ)
        return NULL;
    *size = get_number(&code, 4, 0);
    return module_type == DP_SLAVE_TYPE && parameter == DP_SLAVE_DIAG && offset + *size <= sizeof s_dp_diag ? s_dp_diag + offset : NULL;
}

static void monitoring_read_parameters(const request *rq, reply *rp)
{
    span container = find_tag(rq->content, 142), content;
    uint32_t id;
    if (find_tag(container, 141).p)
    {
        monitoring_read(rq, rp);
        return;
    }
    uint32_t t = begin_tag(rp, 1);
    while (next_tag(&container, &id, &content))
    {
        if (id != 22)
            continue;
        uint32_t module_type = get_u32(&content), instance = get_u32(&content), parameter = get_u32(&content);
        uint32_t offset = get_u32(&content), size = get_number(&content, 2, 1);
        uint16_t var = (uint16_t)get_number(&content, 2, 1);
        (void)instance;
        if (module_type != DP_SLAVE_TYPE || parameter != DP_SLAVE_DIAG || offset + size > sizeof s_dp_diag)
        {
            uint8_t value[1] = { E_NO_OBJECT };
            put_u16(rp, (uint16_t)(var | 0x8000));
            for (uint32_t i = 0; i < size; i++)
            {
                put(rp, value, 1);
                value[0] = 0;
            }
            continue;
        }
        put_u16(rp, var);
        put(rp, s_dp_diag + offset, size);
    }
    end_tag(rp, t);
}

/* ---- AS-Interface (part 028): the device has one AS-i master (module type 130, instance 0) whose bus carries
 * two plain stand-in slaves: address 1, profile S-7.F (IO code 7, ID code F, ID1 F, ID2 E) and address 5,
 * profile S-0.1 (IO code 0, ID code 1, ID1 F, ID2 F). The scan of the master (group 11, command 1; another
 * module type goes to the scans before it) answers a list tag 0x81 a slave: its connector (tag 2: module
 * type 131, one parameter) and parameter 256 (tag 3: address, name plate (IO code high nibble, ID code low),
 * id (ID1 high byte, ID2 low byte; high byte first, as 097's byte data reads it)). The master's commands
 * (group 23, command 3; part 028's ASiCommand): an IO mapping tag (129) holding the key (tag 1: module type,
 * connector id) and the command (tag 3); change address (1: old, new address) moves a slave to a free address
 * (1 to 31, bit 16#20 a B slave) and answers the command and its result (tag 4: 0 done, 1 no slave at the old
 * address, 2 the new address is taken or none). */

enum { ASI_MASTER_TYPE = 130, ASI_SLAVE_TYPE = 131, ASI_SLAVE_PARAMETER = 256, ASI_CHANGE_ADDRESS = 1 };

static struct
{
    uint8_t address, io, id, id1, id2;
} s_asi_slaves[] = { { 1, 0x7, 0xF, 0xF, 0xE }, { 5, 0x0, 0x1, 0xF, 0xF } };

static int asi_find(uint8_t address)
{
    for (int i = 0; i < (int)(sizeof s_asi_slaves / sizeof s_asi_slaves[0]); i++)
        if (s_asi_slaves[i].address == address)
            return i;
    return -1;
}

/* Group 11/1: the scan of the AS-i master's bus; the scans of other masters as before. */
static void asi_scan(const request *rq, reply *rp)
{
    span root = find_tag(find_tag(rq->content, 0x81), 4);
    uint16_t module_type = (uint16_t)get_number(&root, 2, 1);
    uint32_t module_instance = get_u32(&root);
    if (module_type != ASI_MASTER_TYPE)
    {
        etc_scan(rq, rp);
        return;
    }
    if (module_instance != 0 || !root.p)
    {
        put_u16_tag(rp, TAG_ERROR, E_NO_OBJECT);
        return;
    }
    put_u16_tag(rp, 1, E_OK);
    for (size_t i = 0; i < sizeof s_asi_slaves / sizeof s_asi_slaves[0]; i++)
    {
        uint32_t t = begin_tag(rp, 0x81);
        uint32_t c = begin_tag(rp, 2);
        put_u16(rp, ASI_SLAVE_TYPE);
        put_u16(rp, 1);
        end_tag(rp, c);
        uint8_t value[4] = { s_asi_slaves[i].address, (uint8_t)(s_asi_slaves[i].io << 4 | s_asi_slaves[i].id) };
        uint16_t id = (uint16_t)(s_asi_slaves[i].id1 << 8 | s_asi_slaves[i].id2);
        value[2] = (uint8_t)(id >> 8);
        value[3] = (uint8_t)id;
        etc_scan_parameter(rp, ASI_SLAVE_PARAMETER, SCAN_TYPE_UDINT, value, 4);
        end_tag(rp, t);
    }
}

/* Group 23/3: a command to the AS-i master. */
static void asi_master_command(const request *rq, reply *rp)
{
    span mapping = find_tag(rq->content, 129), key = find_tag(mapping, 1), body = find_tag(mapping, 3);
    uint16_t module_type = (uint16_t)get_number(&key, 2, 1);
    uint8_t command = (uint8_t)get_number(&body, 1, 1);
    if (module_type != ASI_MASTER_TYPE || !body.p)
    {
        put_u16_tag(rp, TAG_ERROR, E_NO_OBJECT);
        return;
    }
    if (command != ASI_CHANGE_ADDRESS)
    {
        put_u16_tag(rp, TAG_ERROR, E_NOT_SUPPORTED);
        return;
    }
    uint8_t old_address = (uint8_t)get_number(&body, 1, 1), new_address = (uint8_t)get_number(&body, 1, 1);
    int slave = asi_find(old_address);
    uint8_t number = new_address & 0x1F, result = 0;
    if (slave < 0)
        result = 1;
    else if ((new_address & ~0x3F) || number == 0 || (new_address != old_address && asi_find(new_address) >= 0))
        result = 2;
    else
        s_asi_slaves[slave].address = new_address;
    uint32_t t = begin_tag(rp, 129);
    uint32_t r = begin_tag(rp, 4);
    put(rp, &command, 1);
    put(rp, &result, 1);
    end_tag(rp, r);
    end_tag(rp, t);
}

/* ---- PROFIBUS DP scan (part 069): the bus of the device's DP master (module type 32, instance 0) carries the
 * master itself (station 1, ident number 16#0691, that of the GSD Part069Master.gsd) and the plain stand-in DP
 * station of the diagnosis above (station 3, ident number 16#0690, assigned to the master at address 1, its
 * configuration 16#10 16#20: the modules "8 DI" and "8 DO" of Part069Slave.gsd). The scan of the master
 * (group 11, command 1; another module type goes to the scans before it) answers a list tag 0x81 a station:
 * its connector (tag 2: module type 32 for a master, 33 for a slave) and its parameters (tag 3): station
 * address (4096), ident number (4097, high byte first, as 097's byte data reads it), master address (4098)
 * and, for the slave, its configuration (4099). */

enum { DP_MASTER_TYPE = 32, DP_SCAN_TYPE_BYTE = 2 };

static const struct
{
    uint16_t type;
    uint8_t station, master;
    uint16_t ident;
    uint8_t config_length, config[2];
} s_dp_stations[] = { { DP_MASTER_TYPE, 1, 1, 0x0691, 0, { 0 } }, { DP_SLAVE_TYPE, 3, 1, 0x0690, 2, { 0x10, 0x20 } } };

static void pn_scan(const request *rq, reply *rp);

/* Group 11/1: the scan of the DP master's bus; the scans of other masters as before (PROFINET, AS-i, EtherCAT). */
static void dp_scan(const request *rq, reply *rp)
{
    span root = find_tag(find_tag(rq->content, 0x81), 4);
    uint16_t module_type = (uint16_t)get_number(&root, 2, 1);
    uint32_t module_instance = get_u32(&root);
    if (module_type != DP_MASTER_TYPE)
    {
        pn_scan(rq, rp);
        return;
    }
    if (module_instance != 0 || !root.p)
    {
        put_u16_tag(rp, TAG_ERROR, E_NO_OBJECT);
        return;
    }
    put_u16_tag(rp, 1, E_OK);
    for (size_t i = 0; i < sizeof s_dp_stations / sizeof s_dp_stations[0]; i++)
    {
        uint32_t t = begin_tag(rp, 0x81);
        uint32_t c = begin_tag(rp, 2);
        put_u16(rp, s_dp_stations[i].type);
        put_u16(rp, (uint16_t)(s_dp_stations[i].config_length ? 4 : 3));
        end_tag(rp, c);
        uint8_t ident[2] = { (uint8_t)(s_dp_stations[i].ident >> 8), (uint8_t)s_dp_stations[i].ident };
        etc_scan_parameter(rp, 4096, DP_SCAN_TYPE_BYTE, &s_dp_stations[i].station, 1);
        etc_scan_parameter(rp, 4097, SCAN_TYPE_WORD, ident, 2);
        etc_scan_parameter(rp, 4098, DP_SCAN_TYPE_BYTE, &s_dp_stations[i].master, 1);
        if (s_dp_stations[i].config_length)
            etc_scan_parameter(rp, 4099, DP_SCAN_TYPE_BYTE, s_dp_stations[i].config, s_dp_stations[i].config_length);
        end_tag(rp, t);
    }
}
/* ---- End of the PROFIBUS DP scan (part 069). */

/* ---- PROFINET IO scan (part 041): the scan of the device's PROFINET IO controller (group 11, command 1, module
 * type 80; another module type goes to the scans before it) finds the stand-in IO device whose records the
 * PROFINET services above keep: one list tag 0x81, its connector (tag 2: module type 81) and its DCP
 * identification as parameters (tag 3; the ids of part 041's SlaveModelInfo.ParamId): vendor id 16#0041 (1),
 * device id 16#0001 (2), revision 1 (3; numbers low byte first), type of station "Test PN Device" (4), station
 * name "pn-station-1" (10), MAC 00-0E-CF-00-00-41 (11), IP address 192.168.0.2 (12) and subnet mask
 * 255.255.255.0 (13) (bytes as on the wire). */

enum { PN_MASTER_TYPE = 80, PN_SLAVE_TYPE = 81, PN_SCAN_TYPE_BYTE = 2 };

static void pn_scan(const request *rq, reply *rp)
{
    span root = find_tag(find_tag(rq->content, 0x81), 4);
    uint16_t module_type = (uint16_t)get_number(&root, 2, 1);
    if (module_type != PN_MASTER_TYPE || !root.p)
    {
        asi_scan(rq, rp);
        return;
    }
    static const char type_of_station[] = "Test PN Device", station_name[] = "pn-station-1";
    static const uint8_t mac[] = { 0x00, 0x0E, 0xCF, 0x00, 0x00, 0x41 }, mask[] = { 255, 255, 255, 0 };
    uint8_t ip[4] = { PN_STATION_IP >> 24, (PN_STATION_IP >> 16) & 0xFF, (PN_STATION_IP >> 8) & 0xFF, PN_STATION_IP & 0xFF };
    uint32_t vendor = 0x0041, device = 0x0001, revision = 1;
    put_u16_tag(rp, 1, E_OK);
    uint32_t t = begin_tag(rp, 0x81);
    uint32_t c = begin_tag(rp, 2);
    put_u16(rp, PN_SLAVE_TYPE);
    put_u16(rp, 8);
    end_tag(rp, c);
    etc_scan_parameter(rp, 1, SCAN_TYPE_UDINT, &vendor, 4);
    etc_scan_parameter(rp, 2, SCAN_TYPE_UDINT, &device, 4);
    etc_scan_parameter(rp, 3, SCAN_TYPE_UDINT, &revision, 4);
    etc_scan_parameter(rp, 4, SCAN_TYPE_STRING, type_of_station, sizeof type_of_station);
    etc_scan_parameter(rp, 10, SCAN_TYPE_STRING, station_name, sizeof station_name);
    etc_scan_parameter(rp, 11, PN_SCAN_TYPE_BYTE, mac, sizeof mac);
    etc_scan_parameter(rp, 12, PN_SCAN_TYPE_BYTE, ip, sizeof ip);
    etc_scan_parameter(rp, 13, PN_SCAN_TYPE_BYTE, mask, sizeof mask);
    end_tag(rp, t);
}

/* ---- end of the PROFINET IO scan (part 041) */

/* ---- IO-Link (part 140): the device's IO-Link master (module type 160, instance 0) has on its first port (port
 * 0) one plain stand-in IO-Link device, that of tests' Data/IODD/Part140-TestSensor-20261213-IODD1.1.xml
 * (vendor 418, device 4242), whose parameters are kept in memory: index 0 the direct parameter page 1 (16 bytes,
 * read only), 2 the system command (one byte, write only), 16 the vendor name (read only) and 64 the setpoint
 * (two bytes, high byte first, 0 to 1000, read and write). The scan of the master (group 11, command 1; another
 * module type goes to the scans before it) answers one list tag 0x81: its connector (tag 2: module type 163, the
 * IODD 1.1 device) and its parameters (tag 3): vendor id (1), device id (2) and the device's description id as
 * part 140's converter names it (4: vendor id in four and device id in six hex digits). The parameter services
 * (group 22, command 0 read, 1 write; part 140's IOLinkServiceHandler): data tag 0 holds the module type and the
 * module instance of the device (32 bits each), its port, a zero byte, the index (16 bits), the subindex, the
 * length and the bytes of a write; the reply's data tag 0 holds the result (0 read, 2 written; 1 or 3 a read or
 * write error, with the IO-Link error code 16#80 and its additional code as value; 16#8A no device on the port),
 * the length and the bytes read. Subindex 0 stands for the whole parameter, another for one byte of index 0. */

enum { IOL_MASTER_TYPE = 160, IOL_DEVICE_101_TYPE = 162, IOL_DEVICE_11_TYPE = 163, IOL_SERVICE_READ = 0, IOL_SERVICE_WRITE = 1 };
enum { IOL_READ_OK = 0, IOL_READ_ERROR = 1, IOL_WRITE_OK = 2, IOL_WRITE_ERROR = 3, IOL_NOT_ACTIVE = 0x8A };
enum { IOL_VENDOR = 418, IOL_DEVICE = 4242, IOL_SETPOINT_MAX = 1000 };

static uint8_t s_iol_direct_parameters[16] = { 0, 0, 23, 1, 0x11, 2, 0, IOL_VENDOR >> 8, IOL_VENDOR & 0xFF, 0, IOL_DEVICE >> 8, IOL_DEVICE & 0xFF };
static uint8_t s_iol_setpoint[2] = { 0, 100 };
static const char s_iol_vendor_name[] = "Test Vendor";

/* The reply of a parameter service: result, length and the bytes. */
static void iol_reply(reply *rp, uint8_t result, const uint8_t *data, uint8_t size)
{
    uint32_t t = begin_tag(rp, 0);
    put(rp, &result, 1);
    put(rp, &size, 1);
    put(rp, data, size);
    end_tag(rp, t);
}

static void iol_error(reply *rp, uint8_t result, uint8_t additional_code)
{
    uint8_t error[2] = { 0x80, additional_code };
    iol_reply(rp, result, error, 2);
}

/* Groups 22/0 and 22/1: reading and writing a parameter of the device on the port. */
static void iol_parameter(const request *rq, reply *rp)
{
    span d = find_tag(rq->content, 0);
    uint32_t module_type = get_u32(&d), instance = get_u32(&d);
    uint8_t port = (uint8_t)get_number(&d, 1, 1);
    get_number(&d, 1, 1);
    uint16_t index = (uint16_t)get_number(&d, 2, 1);
    uint8_t sub = (uint8_t)get_number(&d, 1, 1), length = (uint8_t)get_number(&d, 1, 1);
    const uint8_t *data = d.p;
    int write = rq->cmd == IOL_SERVICE_WRITE;
    uint8_t error = write ? IOL_WRITE_ERROR : IOL_READ_ERROR;
    if (!d.p || (module_type != IOL_DEVICE_101_TYPE && module_type != IOL_DEVICE_11_TYPE) || instance != 0 || port != 0)
    {
        iol_reply(rp, IOL_NOT_ACTIVE, NULL, 0);
        return;
    }
    if (write && (length > (uint32_t)(d.end - d.p)))
        length = (uint8_t)(d.end - d.p);
    switch (index)
    {
    case 0:
        if (write)
            iol_error(rp, error, 0x23); /* access denied */
        else if (sub > sizeof s_iol_direct_parameters)
            iol_error(rp, error, 0x12); /* subindex not available */
        else if (sub)
            iol_reply(rp, IOL_READ_OK, s_iol_direct_parameters + sub - 1, 1);
        else
            iol_reply(rp, IOL_READ_OK, s_iol_direct_parameters, sizeof s_iol_direct_parameters);
        return;
    case 2:
        if (!write)
            iol_error(rp, error, 0x23);
        else if (length != 1)
            iol_error(rp, error, length > 1 ? 0x33 : 0x34); /* length overrun, underrun */
        else if (data[0] < 1 || data[0] > 6)
            iol_error(rp, error, 0x35); /* function not available */
        else
            iol_reply(rp, IOL_WRITE_OK, NULL, 0);
        return;
    case 16:
        if (write)
            iol_error(rp, error, 0x23);
        else
            iol_reply(rp, IOL_READ_OK, (const uint8_t *)s_iol_vendor_name, (uint8_t)strlen(s_iol_vendor_name));
        return;
    case 64:
        if (sub > 0)
            iol_error(rp, error, 0x12);
        else if (!write)
            iol_reply(rp, IOL_READ_OK, s_iol_setpoint, sizeof s_iol_setpoint);
        else if (length != sizeof s_iol_setpoint)
            iol_error(rp, error, length > sizeof s_iol_setpoint ? 0x33 : 0x34);
        else if ((data[0] << 8 | data[1]) > IOL_SETPOINT_MAX)
            iol_error(rp, error, 0x30); /* value out of range */
        else
        {
            memcpy(s_iol_setpoint, data, sizeof s_iol_setpoint);
            iol_reply(rp, IOL_WRITE_OK, NULL, 0);
        }
        return;
    default:
        iol_error(rp, error, 0x11); /* index not available */
    }
}

/* Group 11/1: the scan of the IO-Link master's ports; the scans of other masters as before. */
static void iol_scan(const request *rq, reply *rp)
{
    span root = find_tag(find_tag(rq->content, 0x81), 4);
    uint16_t module_type = (uint16_t)get_number(&root, 2, 1);
    uint32_t module_instance = get_u32(&root);
    if (module_type != IOL_MASTER_TYPE || !root.p)
    {
        dp_scan(rq, rp);
        return;
    }
    if (module_instance != 0)
    {
        put_u16_tag(rp, TAG_ERROR, E_NO_OBJECT);
        return;
    }
    static const char id[] = "01a2001092";
    uint32_t vendor = IOL_VENDOR, device = IOL_DEVICE;
    put_u16_tag(rp, 1, E_OK);
    uint32_t t = begin_tag(rp, 0x81);
    uint32_t c = begin_tag(rp, 2);
    put_u16(rp, IOL_DEVICE_11_TYPE);
    put_u16(rp, 0);
    end_tag(rp, c);
    etc_scan_parameter(rp, 1, SCAN_TYPE_UDINT, &vendor, 4);
    etc_scan_parameter(rp, 2, SCAN_TYPE_UDINT, &device, 4);
    etc_scan_parameter(rp, 4, SCAN_TYPE_STRING, id, sizeof id);
    end_tag(rp, t);
}

/* ---- end of IO-Link (part 140) */

/* ---- The device's modules (part 097's Scan for Devices on the PLC, whose connectors name no scan of their own,
 * so it asks for module type 0, the device itself): the device carries the masters whose buses the scans above
 * answer: the EtherCAT master (module type 64), the AS-i master (130), the PROFINET IO controller (80) and the
 * IO-Link master (160), each as the test descriptions name them. The scan of the device (group 11, command 1,
 * module type 0; another module type goes to the scans before it) answers a list tag 0x81 a module: its
 * connector (tag 2: the module type) and its description id (tag 3, parameter 4). */

enum { DEVICE_MODULE_TYPE = 0 };

static const struct
{
    uint16_t type;
    const char *id;
} s_device_modules[] = { { ETC_MASTER_TYPE, "0000 0157" }, { ASI_MASTER_TYPE, "0000 0130" }, { PN_MASTER_TYPE, "0000 0050" }, { IOL_MASTER_TYPE, "0000 0140" } };

static void device_scan(const request *rq, reply *rp)
{
    span root = find_tag(find_tag(rq->content, 0x81), 4);
    uint16_t module_type = (uint16_t)get_number(&root, 2, 1);
    uint32_t module_instance = get_u32(&root);
    if (module_type != DEVICE_MODULE_TYPE || !root.p)
    {
        iol_scan(rq, rp);
        return;
    }
    if (module_instance != 0)
    {
        put_u16_tag(rp, TAG_ERROR, E_NO_OBJECT);
        return;
    }
    put_u16_tag(rp, 1, E_OK);
    for (size_t i = 0; i < sizeof s_device_modules / sizeof s_device_modules[0]; i++)
    {
        uint32_t t = begin_tag(rp, 0x81);
        uint32_t c = begin_tag(rp, 2);
        put_u16(rp, s_device_modules[i].type);
        put_u16(rp, 0);
        end_tag(rp, c);
        etc_scan_parameter(rp, 4, SCAN_TYPE_STRING, s_device_modules[i].id, (uint16_t)(strlen(s_device_modules[i].id) + 1));
        end_tag(rp, t);
    }
}

/* ---- The user management (group 12; part 153's DeviceUserManagement): the device keeps the users and groups
 * that a download gives it, with the flags of both lists, and an upload returns them. A download (command 2)
 * holds the user list flags (tag 1), the group list flags (tag 2), a tag 0x81 a user (name 3, flags 4, password
 * hash 5) and a tag 0x82 a group (name 3, flags 4, user members 7, group members 6); it replaces what the
 * device held. The upload (command 1) answers the same tags. Before the first download both lists are empty
 * and their flags are all but "admin user", as 153 gives a new list. */

#define MAX_USERS 32
#define MAX_MEMBERS 32

typedef struct
{
    char name[64];
    uint32_t flags;
    char hash[128];
} um_user;

typedef struct
{
    char name[64];
    uint32_t flags;
    int nusers, ngroups;
    char users[MAX_MEMBERS][64], groups[MAX_MEMBERS][64];
} um_group;

static struct
{
    uint32_t user_flags, group_flags;
    int nusers, ngroups;
    um_user users[MAX_USERS];
    um_group groups[MAX_USERS];
} s_um = { ~0x100u, ~0x100u, 0, 0 };

/* Group 12/2: the download of the users and groups. */
static void um_download(const request *rq, reply *rp)
{
    (void)rp;
    span s = rq->content, content, inner;
    uint32_t id, inner_id;
    s_um.nusers = s_um.ngroups = 0;
    while (next_tag(&s, &id, &content))
    {
        if (id == 1)
            s_um.user_flags = get_u32(&content);
        else if (id == 2)
            s_um.group_flags = get_u32(&content);
        else if (id == 0x81 && s_um.nusers < MAX_USERS)
        {
            um_user *user = &s_um.users[s_um.nusers++];
            memset(user, 0, sizeof *user);
            while (next_tag(&content, &inner_id, &inner))
                if (inner_id == 3)
                    get_string(inner, user->name, sizeof user->name);
                else if (inner_id == 4)
                    user->flags = get_u32(&inner);
                else if (inner_id == 5)
                    get_string(inner, user->hash, sizeof user->hash);
        }
        else if (id == 0x82 && s_um.ngroups < MAX_USERS)
        {
            um_group *group = &s_um.groups[s_um.ngroups++];
            memset(group, 0, sizeof *group);
            while (next_tag(&content, &inner_id, &inner))
                if (inner_id == 3)
                    get_string(inner, group->name, sizeof group->name);
                else if (inner_id == 4)
                    group->flags = get_u32(&inner);
                else if (inner_id == 7 && group->nusers < MAX_MEMBERS)
                    get_string(inner, group->users[group->nusers++], sizeof group->users[0]);
                else if (inner_id == 6 && group->ngroups < MAX_MEMBERS)
                    get_string(inner, group->groups[group->ngroups++], sizeof group->groups[0]);
        }
    }
}

/* Group 12/1: the upload of the users and groups. */
static void um_upload(const request *rq, reply *rp)
{
    (void)rq;
    put_u32_tag(rp, 1, s_um.user_flags);
    put_u32_tag(rp, 2, s_um.group_flags);
    for (int i = 0; i < s_um.nusers; i++)
    {
        uint32_t t = begin_tag(rp, 0x81);
        put_string_tag(rp, 3, s_um.users[i].name);
        put_u32_tag(rp, 4, s_um.users[i].flags);
        put_string_tag(rp, 5, s_um.users[i].hash);
        end_tag(rp, t);
    }
    for (int i = 0; i < s_um.ngroups; i++)
    {
        uint32_t t = begin_tag(rp, 0x82);
        put_string_tag(rp, 3, s_um.groups[i].name);
        put_u32_tag(rp, 4, s_um.groups[i].flags);
        for (int j = 0; j < s_um.groups[i].nusers; j++)
            put_string_tag(rp, 7, s_um.groups[i].users[j]);
        for (int j = 0; j < s_um.groups[i].ngroups; j++)
            put_string_tag(rp, 6, s_um.groups[i].groups[j]);
        end_tag(rp, t);
    }
}

/* ---- end of the user management */

static const struct
{
    uint16_t group, cmd;
    handler fn;
} s_handlers[] = {
    { 1, 1, device_identify },
    { 1, 2, device_login },
    { 1, 3, device_logout },
    { 2, 1, app_login },
    { 2, 2, app_logout },
    { 2, 3, app_create },
    { 2, 4, app_delete },
    { 2, 5, app_download },
    { 2, 16, app_start },
    { 2, 17, app_stop },
    { 2, 18, app_reset },
    { 2, 19, app_set_breakpoint },
    { 2, 20, app_status },
    { 2, 21, app_delete_breakpoint },
    { 2, 22, app_call_stack },
    { 2, 24, app_list },
    { 2, 32, app_release_forces },
    { 2, 33, app_force_list },
    { 2, 41, app_info },
    { 2, 53, app_content },
    { 3, 1, monitoring_read },
    { 3, 2, monitoring_write },
    { 3, 3, monitoring_force },
    { 27, 1, monitoring2_read },
    { 27, 2, monitoring2_write },
    { 27, 3, monitoring2_write },
    { 8, 1, file_info },
    { 8, 2, file_begin },
    { 8, 3, file_begin },
    { 8, 4, file_put_data },
    { 8, 5, file_begin },
    { 8, 6, file_begin },
    { 8, 7, file_get_data },
    { 8, 8, file_end },
    { 8, 9, file_cancel },
    { 8, 12, file_dir_info },
    { 8, 14, file_delete },
    { 8, 15, file_rename },
    { 8, 18, file_rename },
    { 15, 1, trace_list },
    { 15, 2, trace_create },
    { 15, 3, trace_delete },
    { 15, 4, trace_complete },
    { 15, 5, trace_open },
    { 15, 6, trace_close },
    { 15, 7, trace_read },
    { 15, 9, trace_get_config },
    { 15, 10, trace_set_state },
    { 15, 11, trace_set_state },
    { 15, 13, trace_add },
    { 15, 16, trace_set_state },
    { 23, 2, fdt_service },
    { 11, 1, etc_scan },
    { 23, 1, etc_service },
    { 25, 1, pnio_service },
    { 3, 1, monitoring_read_parameters },
    { 11, 1, asi_scan },
    { 23, 3, asi_master_command },
    { 11, 1, pn_scan }, /* part 041: the PROFINET IO scan */
    { 11, 1, dp_scan }, /* part 069: the DP scan, then the scans before it */
    { 22, 0, iol_parameter }, /* part 140: IO-Link parameters */
    { 22, 1, iol_parameter },
    { 11, 1, iol_scan }, /* part 140: the IO-Link scan, then the scans before it */
    { 11, 1, device_scan }, /* part 097: the scan of the device's modules, then the scans before it */
    { 12, 1, um_upload },
    { 12, 2, um_download },
    { 5, 1, log_entries },
    { 5, 2, log_components },
};

/* ---- Sending a request: answered at once into the caller's reply buffer. */

#define TAG_NOT_SUPPORTED 0xFF7F

static int answer(const uint8_t *request_data, uint32_t n, reply *rp)
{
    span s = { request_data, request_data + n };
    if (n < 16)
        return ERR_PARAMETER;
    span h = s;
    uint16_t protocol = (uint16_t)get_number(&h, 2, 0), header_length = (uint16_t)get_number(&h, 2, 0);
    request rq;
    rq.group = (uint16_t)get_number(&h, 2, 0);
    rq.cmd = (uint16_t)get_number(&h, 2, 0);
    rq.session = get_number(&h, 4, 0);
    uint32_t content_length = get_number(&h, 4, 0);
    rq.content.p = request_data + 4 + header_length;
    rq.content.end = rq.content.p + content_length;
    if (rq.content.end > s.end)
        return ERR_PARAMETER;

    put_u16(rp, protocol);
    put_u16(rp, 12);
    put_u16(rp, (uint16_t)(rq.group | 0x80));
    put_u16(rp, rq.cmd);
    put_u32(rp, rq.session);
    put_u32(rp, 0);
    uint32_t start = rp->len;
    trace_cycle();
    task_cycle();
    handler fn = NULL;
    int group_known = 0;
    for (size_t i = 0; i < sizeof s_handlers / sizeof s_handlers[0]; i++)
    {
        group_known |= s_handlers[i].group == (rq.group & 0x7F);
        if (s_handlers[i].group == (rq.group & 0x7F) && s_handlers[i].cmd == rq.cmd)
            fn = s_handlers[i].fn;
    }
    if (fn)
        fn(&rq, rp);
    else /* the layer 7 errors of an unknown command group and of an unknown command */
        put_u16_tag(rp, TAG_NOT_SUPPORTED, group_known ? E_UNKNOWN_CMD : E_UNKNOWN_CMD_GROUP);
    uint32_t length = rp->len - start;
    if (rp->len > rp->cap)
        return 258; /* message too large */
    for (int i = 0; i < 4; i++)
        rp->buf[12 + i] = (uint8_t)(length >> (8 * i));
    return ERR_OK;
}

int BeginSendRequest(uint32_t hGateway, uint32_t hChannel, PDU pduRequest, PDU *ppduResponse, ASYNCRESULT *pAsyncRes)
{
    if (!is_connected(hGateway))
        return ERR_GW_INVALID_CONN;
    if (!channel_valid(hChannel))
        return ERR_CHC_INVALID;
    pAsyncRes->ulRequestId = s_next_request++;
    if (!ppduResponse->data)
    {
        ppduResponse->nCount = COMM_BUFFER_SIZE;
        ppduResponse->data = malloc(COMM_BUFFER_SIZE);
    }
    reply rp = { ppduResponse->data, ppduResponse->nCount, 0 };
    int result = answer(pduRequest.data, pduRequest.nCount, &rp);
    ppduResponse->nCount = result == ERR_OK ? rp.len : 0;
    return result;
}

/* Requests are answered within BeginSendRequest; nothing is left pending. */
int EndSendRequest(ASYNCRESULT *pAsyncRes, PDU *ppduResp)
{
    (void)pAsyncRes;
    (void)ppduResp;
    return ERR_INVALID_HANDLE;
}

/* Every request is done: all of its items complete. */
int GetRequestStatus(ASYNCRESULT *pAsyncRes, uint16_t *pwStatus, uint8_t *pbyScalingFactor, int32_t *pnItemsComplete, int32_t *pnTotalItems)
{
    (void)pAsyncRes;
    *pwStatus = 0;
    *pbyScalingFactor = 0;
    *pnItemsComplete = 1;
    *pnTotalItems = 1;
    return ERR_OK;
}
