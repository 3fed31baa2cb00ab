/* Part of the stand-in for the platform: the polygon regions of gdi32.dll that the visualization elements
 * (part 064, hit test of polygon elements) make, for Mono on Linux. Mapped by the <dllmap> entry in the
 * .dll.config of the part that calls it (Mono's own map sends gdi32 to libgdiplus, which has no regions). */
#include <stdlib.h>
#include <string.h>

typedef struct { int x; int y; } POINT;

typedef struct {
    int count;
    int mode;        /* 1 ALTERNATE (even-odd), 2 WINDING (non-zero) */
    POINT points[];
} POLYGON_REGION;

/* A region of the polygon the points describe; the points are copied. NULL for fewer than three points. */
void *CreatePolygonRgn(const POINT *points, int count, int mode)
{
    POLYGON_REGION *region;
    if (points == NULL || count < 3)
        return NULL;
    region = malloc(sizeof(POLYGON_REGION) + (size_t)count * sizeof(POINT));
    if (region == NULL)
        return NULL;
    region->count = count;
    region->mode = mode;
    memcpy(region->points, points, (size_t)count * sizeof(POINT));
    return region;
}

/* Nonzero where the point is inside: a ray to the right crosses the edges (half-open in y, so a shared
 * vertex counts once); ALTERNATE takes an odd number of crossings, WINDING a nonzero sum of directions. */
int PtInRegion(void *handle, int x, int y)
{
    POLYGON_REGION *region = handle;
    int i, crossings = 0, winding = 0;
    if (region == NULL)
        return 0;
    for (i = 0; i < region->count; i++) {
        POINT a = region->points[i];
        POINT b = region->points[(i + 1) % region->count];
        if ((a.y <= y) != (b.y <= y)) {
            /* x of the edge at height y, compared without division: a.x + (y - a.y) * (b.x - a.x) / (b.y - a.y) > x */
            long long lhs = (long long)(y - a.y) * (b.x - a.x);
            long long rhs = (long long)(x - a.x) * (b.y - a.y);
            int right = (b.y > a.y) ? (lhs > rhs) : (lhs < rhs);
            if (right) {
                crossings++;
                winding += (b.y > a.y) ? 1 : -1;
            }
        }
    }
    return region->mode == 2 ? winding != 0 : (crossings & 1);
}

/* Frees a region of CreatePolygonRgn; nonzero where there was one. */
int DeleteObject(void *handle)
{
    if (handle == NULL)
        return 0;
    free(handle);
    return 1;
}
