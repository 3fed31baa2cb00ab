/* Part of the stand-in for the platform: the gateway client library GWClient.dll that parts 029 and
 * 153 call, for Mono on Linux. It offers one communication driver, whose gateway runs on this machine
 * (the driver parameter "Address" must name this machine), and behind that gateway one plain stand-in
 * device kept in memory, which the address resolution and the network scan find. Operations complete
 * within their Begin call: connecting answers at once, a resolution calls its node callback for each
 * node found and then the completion callback. Mapped by the <dllmap> in the .dll.config of 029 and 153. */
#include <arpa/inet.h>
#include <ifaddrs.h>
#include <netdb.h>
#include <netinet/in.h>
#include <stdint.h>
#include <string.h>
#include <sys/socket.h>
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
    pfCallback(DRIVER_HANDLE, &DRIVER_GUID, u"TCP/IP", &params, 1, 0);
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
