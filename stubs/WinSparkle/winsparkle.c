/* Stand-in for WinSparkle.dll (a Windows-only updater library): a small working
 * replacement with only the functions RendaTor.AutoUpdate calls, built into
 * libWinSparkle.so for Mono. A check fetches the appcast over HTTP/1.0 on its
 * own thread and compares its highest sparkle:version with the app's version. */
#include <ctype.h>
#include <netdb.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/time.h>
#include <unistd.h>

#define API __attribute__((visibility("default")))
typedef void (*vcb)(void);
typedef int (*icb)(void);

static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
static char *url, *details[5];            /* company, app, version, location, allUsers */
static vcb on_error, on_shutdown, on_none, on_found;
static icb on_can_shutdown;
static pthread_t th;
static int have_th, inited;

static char *u16to8(const uint16_t *s) {  /* UTF-16 -> UTF-8 */
    size_t n = 0;
    if (!s) return NULL;
    while (s[n]) n++;
    char *o = malloc(n * 3 + 1), *p = o;
    for (size_t i = 0; o && i < n; i++) {
        uint32_t c = s[i];
        if (c >> 10 == 0x36 && s[i + 1] >> 10 == 0x37) c = 0x10000 + ((c & 0x3FF) << 10) + (s[++i] & 0x3FF);
        int k = c < 0x80 ? 0 : c < 0x800 ? 1 : c < 0x10000 ? 2 : 3;
        *p++ = k ? (0xFF80 >> k & 0xFF) | c >> 6 * k : c;
        while (k--) *p++ = 0x80 | (c >> 6 * k & 63);
    }
    if (o) *p = 0;
    return o;
}

static int vercmp(const char *a, const char *b) {  /* numeric, per component */
    while (*a || *b) {
        unsigned long x = strtoul(a, (char **)&a, 10), y = strtoul(b, (char **)&b, 10);
        if (x != y) return x < y ? -1 : 1;
        if (*a && *a != '.') break;
        if (*b && *b != '.') break;
        if (*a) a++;
        if (*b) b++;
    }
    return 0;
}

/* GET url; returns body (malloc) if status 200, else NULL */
static char *http_get(const char *u) {
    char host[256], port[8] = "80", req[2048], *buf = NULL, *e;
    size_t len = 0, cap = 0;
    struct addrinfo hints = {.ai_socktype = SOCK_STREAM}, *ai, *r;
    int fd = -1, n;
    if (sscanf(u, "http://%255[^:/?#]:%7[0-9]", host, port) < 1) return NULL;
    const char *path = strchr(u + 7, '/');
    n = snprintf(req, sizeof req, "GET %s HTTP/1.0\r\nHost: %s\r\nUser-Agent: WinSparkle-standin\r\n\r\n",
                 path ? path : "/", host);
    if (n >= (int)sizeof req || getaddrinfo(host, port, &hints, &ai)) return NULL;
    for (r = ai; r; r = r->ai_next) {
        struct timeval tv = {5, 0};
        if ((fd = socket(r->ai_family, r->ai_socktype, r->ai_protocol)) < 0) continue;
        setsockopt(fd, SOL_SOCKET, SO_RCVTIMEO, &tv, sizeof tv);
        setsockopt(fd, SOL_SOCKET, SO_SNDTIMEO, &tv, sizeof tv);  /* also bounds connect() */
        if (!connect(fd, r->ai_addr, r->ai_addrlen)) break;
        close(fd); fd = -1;
    }
    freeaddrinfo(ai);
    if (fd < 0) return NULL;
    if (send(fd, req, n, MSG_NOSIGNAL) == n)
        for (ssize_t k;; len += k) {
            if (cap - len < 4096) {
                if (cap > (64u << 20) || !(e = realloc(buf, cap = cap * 2 + 8192))) { len = 0; break; }
                buf = e;
            }
            if ((k = recv(fd, buf + len, cap - len - 1, 0)) <= 0) { if (k) len = 0; break; }
        }
    close(fd);
    if (len) {
        buf[len] = 0;
        char *sp = strchr(buf, ' ');
        if (!strncmp(buf, "HTTP/", 5) && sp && !strncmp(sp + 1, "200", 3) && !isdigit((unsigned char)sp[4]) &&
            (e = strstr(buf, "\r\n\r\n"))) {
            memmove(buf, e + 4, buf + len + 1 - (e + 4));
            return buf;
        }
    }
    free(buf);
    return NULL;
}

/* highest sparkle:version="X" / 'X' / <sparkle:version>X</...> in feed */
static char *newest(const char *f) {
    char *best = NULL;
    for (const char *p = f, *m; (m = strstr(p, "sparkle:version")); ) {
        const char *s, *e;
        p = m + 15;
        while (isspace((unsigned char)*p)) p++;
        if (*p == '=') {
            for (p++; isspace((unsigned char)*p); p++) ;
            if (*p != '"' && *p != '\'') continue;
            s = p + 1;
            if (!(e = strchr(s, *p))) break;
        } else if (*p == '>' && m > f && m[-1] == '<') {
            s = p + 1;
            if (!(e = strchr(s, '<'))) break;
        } else continue;
        while (s < e && isspace((unsigned char)*s)) s++;
        while (e > s && isspace((unsigned char)e[-1])) e--;
        if (s == e || !isdigit((unsigned char)*s)) continue;
        char *v = strndup(s, e - s);
        if (v && (!best || vercmp(v, best) > 0)) { free(best); best = v; } else free(v);
    }
    return best;
}

static void *check(void *arg) {
    char *u, *cur, *feed, *nv = NULL;
    vcb cb;
    (void)arg;
    pthread_mutex_lock(&mu);
    u = url ? strdup(url) : NULL;
    cur = strdup(details[2] ? details[2] : "0");
    pthread_mutex_unlock(&mu);
    feed = u ? http_get(u) : NULL;
    if (feed) nv = newest(feed);
    pthread_mutex_lock(&mu);
    if (!nv || !cur) cb = on_error;
    else if (vercmp(nv, cur) > 0) {
        fprintf(stderr, "WinSparkle stand-in: update %s is available (current %s); the real library opens its update window here.\n", nv, cur);
        cb = on_found;
    } else cb = on_none;
    pthread_mutex_unlock(&mu);
    if (cb) cb();
    free(u); free(cur); free(feed); free(nv);
    return NULL;
}

static void join_check(void) {  /* join the running check, if any (not from itself) */
    pthread_mutex_lock(&mu);
    pthread_t t = th;
    int h = have_th;
    have_th = 0;
    pthread_mutex_unlock(&mu);
    if (!h) return;
    if (pthread_equal(t, pthread_self())) pthread_detach(t);
    else pthread_join(t, NULL);
}

API void win_sparkle_init(void) { pthread_mutex_lock(&mu); inited = 1; pthread_mutex_unlock(&mu); }

API void win_sparkle_cleanup(void) {
    join_check();
    pthread_mutex_lock(&mu);
    free(url); url = NULL;
    for (int i = 0; i < 5; i++) { free(details[i]); details[i] = NULL; }
    on_error = on_shutdown = on_none = on_found = NULL;
    on_can_shutdown = NULL;
    inited = 0;
    pthread_mutex_unlock(&mu);
}

API void win_sparkle_set_appcast_url(const char *u) {
    char *c = u ? strdup(u) : NULL;
    pthread_mutex_lock(&mu); free(url); url = c; pthread_mutex_unlock(&mu);
}

API void win_sparkle_set_app_details(const uint16_t *company, const uint16_t *app, const uint16_t *ver,
                                     const uint16_t *loc, const uint16_t *all) {
    const uint16_t *in[5] = {company, app, ver, loc, all};
    pthread_mutex_lock(&mu);
    for (int i = 0; i < 5; i++) { free(details[i]); details[i] = u16to8(in[i]); }
    pthread_mutex_unlock(&mu);
}

API void win_sparkle_check_update_without_ui(void) {
    join_check();
    pthread_mutex_lock(&mu);
    have_th = !pthread_create(&th, NULL, check, NULL);
    vcb cb = have_th ? NULL : on_error;
    pthread_mutex_unlock(&mu);
    if (cb) cb();
}

#define SETTER(name, type, var) \
    API void name(type cb) { pthread_mutex_lock(&mu); var = cb; pthread_mutex_unlock(&mu); }
SETTER(win_sparkle_set_error_callback, vcb, on_error)
SETTER(win_sparkle_set_can_shutdown_callback, icb, on_can_shutdown)
SETTER(win_sparkle_set_shutdown_request_callback, vcb, on_shutdown)
SETTER(win_sparkle_set_did_not_find_update_callback, vcb, on_none)
SETTER(win_sparkle_set_did_find_update_callback, vcb, on_found)
