// Stand-in for the native fingerprint engine "idkit" that Fenlaza.IDKit/src/Native.cs P/Invokes
// (the vendor's engine is not available here). It is a plain engine, written from the callers only:
// a template is the ridge field of the image it was made from (for each 8x8-pixel block the ridge
// orientation, period and phase), and two templates are matched by aligning their fields (shift, then
// a fine shift and turn of up to 10 degrees) and scoring how well orientation, period and the ridges'
// phase agree (0..1000; a match from 700, which a rescan of the same finger, moved and turned by a few
// degrees, reaches and another finger does not). Users live in memory per connection ("Type=Memory").
// Licence calls always refuse (BadLicense); nothing here grants a licence.
#include <cstdint>
#include <cstring>
#include <cmath>
#include <cstdio>
#include <map>
#include <set>
#include <string>
#include <vector>
#include <mutex>
#include <algorithm>

#define API extern "C" __attribute__((visibility("default")))

namespace {

enum Err {
    OK = 0, BAD_PARAM = 1101, NO_FINGERPRINT = 1102, BLANK_IMAGE = 1114, BAD_IMAGE = 1115, INIT = 1116, FILE_ERR = 1117,
    BAD_USER = 1118, BAD_INDEX = 1119, NULL_PARAM = 1121, NON_EXISTING_ID = 1125, DUPLICATE_ID = 1126, BAD_USER_ID = 1127,
    BAD_LICENSE = 1129, BAD_FORMAT = 1132, BAD_VALUE = 1133, BAD_TEMPLATE = 1135, QUERY_SYNTAX = 1136, SMALL_IMAGE = 1146,
    NOT_IMPLEMENTED = 1150, NO_FACES = 1161, NO_IRIS = 1163, CON_TYPE = 1203
};

const uint32_t MAGIC = 0x544b4449; // "IDKT"

struct Sample {
    int pos = 0, quality = 0, width = 0, height = 0;
    std::vector<int8_t> feat;
    std::vector<uint8_t> raw; // kept image, when any
};

struct User {
    std::vector<Sample> fp, face, iris;
    std::map<std::string, std::string> stags;
    std::map<std::string, int> itags;
    std::vector<uint8_t> custom;
};

struct Connection {
    bool connected = false;
    std::map<int, User> db;
    std::map<int, int> params;
};

std::recursive_mutex mtx;
bool initialized = false;
Connection defaultConnection;
std::set<Connection*> connections;
std::set<User*> users;
std::set<std::vector<int>*> collections;
std::map<int, int> globalParams;
thread_local Connection* current = nullptr;

Connection& con() { return current ? *current : defaultConnection; }

int param(int p) {
    auto& c = con().params;
    if (c.count(p)) return c[p];
    if (globalParams.count(p)) return globalParams[p];
    switch (p) {
        case 0: return 10;   // best candidates count
        case 1: return 700;  // similarity threshold
        case 3: return 500;  // resolution dpi
        case 4: return 180;  // max rotation
        case 10: return 4096;
        default: return 0;
    }
}

User* U(void* p) { return users.count((User*)p) ? (User*)p : nullptr; }

// Template of a grey image: a field of 8x8-pixel blocks; each block with ridges keeps its ridge
// orientation (the doubled-angle vector of the gradients around it, scaled by their coherence) and its
// ridge period (the lag of the best autocorrelation of the grey profile across the ridges). feat holds
// the field's width and height (2 bytes each), then 4 bytes a block: cos 2θ, sin 2θ, period x4 and the
// phase of the ridges at the block's centre.
const int BLOCK = 8, SEARCH = 8, ROTATION = 10; // block side in pixels; alignment: shifts of up to SEARCH blocks, turns of up to ROTATION degrees

int extract(const uint8_t* img, int w, int h, Sample& s) {
    if (!img) return NULL_PARAM;
    if (w <= 0 || h <= 0) return BAD_IMAGE;
    if (w < 4 * BLOCK || h < 4 * BLOCK) return SMALL_IMAGE;
    double sum = 0, sq = 0;
    for (long i = 0; i < (long)w * h; i++) { sum += img[i]; sq += (double)img[i] * img[i]; }
    double n = (double)w * h, mean = sum / n, dev = std::sqrt(std::max(0.0, sq / n - mean * mean));
    if (dev < 2.0) return BLANK_IMAGE;
    int gw = std::min(w / BLOCK, 65535), gh = std::min(h / BLOCK, 65535), ridges = 0;
    auto px = [&](int x, int y) { return (double)img[(long)y * w + x]; };
    std::vector<float> gx((size_t)w * h, 0), gy((size_t)w * h, 0);
    for (int y = 1; y < h - 1; y++)
        for (int x = 1; x < w - 1; x++) {
            gx[(size_t)y * w + x] = (float)(px(x + 1, y - 1) + 2 * px(x + 1, y) + px(x + 1, y + 1) - px(x - 1, y - 1) - 2 * px(x - 1, y) - px(x - 1, y + 1));
            gy[(size_t)y * w + x] = (float)(px(x - 1, y + 1) + 2 * px(x, y + 1) + px(x + 1, y + 1) - px(x - 1, y - 1) - 2 * px(x, y - 1) - px(x + 1, y - 1));
        }
    s.feat.assign(4 + 4 * (size_t)gw * gh, 0);
    s.feat[0] = (int8_t)(gw & 255); s.feat[1] = (int8_t)(gw >> 8); s.feat[2] = (int8_t)(gh & 255); s.feat[3] = (int8_t)(gh >> 8);
    const int R = 12, P = 16; // orientation window radius; profile half-length
    for (int by = 0; by < gh; by++)
        for (int bx = 0; bx < gw; bx++) {
            int cx = bx * BLOCK + BLOCK / 2, cy = by * BLOCK + BLOCK / 2;
            double xx = 0, yy = 0, xy = 0, m = 0, m2 = 0; int k = 0;
            for (int y = std::max(0, cy - R); y <= std::min(h - 1, cy + R); y++)
                for (int x = std::max(0, cx - R); x <= std::min(w - 1, cx + R); x++) {
                    double a = gx[(size_t)y * w + x], b = gy[(size_t)y * w + x], v = px(x, y);
                    xx += a * a; yy += b * b; xy += a * b; m += v; m2 += v * v; k++;
                }
            m /= k;
            double c = xx - yy, sn = 2 * xy, norm = xx + yy;
            // no ridges: flat grey (background) or gradients with no common direction
            if (m2 / k - m * m < 100 || norm <= 0 || std::hypot(c, sn) < 0.25 * norm) continue;
            double th = std::atan2(sn, c) / 2, nx = std::cos(th), ny = std::sin(th);
            double prof[2 * P + 1] = {0}; int cnt[2 * P + 1] = {0};
            for (int y = std::max(0, cy - P); y <= std::min(h - 1, cy + P); y++)
                for (int x = std::max(0, cx - P); x <= std::min(w - 1, cx + P); x++) {
                    int t = (int)std::lround((x - cx) * nx + (y - cy) * ny) + P;
                    if (t >= 0 && t <= 2 * P) { prof[t] += px(x, y); cnt[t]++; }
                }
            double pm = 0; int pn = 0;
            for (int t = 0; t <= 2 * P; t++) if (cnt[t]) { prof[t] /= cnt[t]; pm += prof[t]; pn++; }
            pm /= std::max(1, pn);
            double ac[P + 2] = {0}, bestAc = 0; int lag = 0;
            for (int l = 0; l <= P + 1; l++) {
                double a = 0; int q = 0;
                for (int t = 0; t + l <= 2 * P; t++) if (cnt[t] && cnt[t + l]) { a += (prof[t] - pm) * (prof[t + l] - pm); q++; }
                ac[l] = q ? a / q : 0;
            }
            // the period is the first autocorrelation peak that comes near the highest one
            for (int l = 3; l <= P; l++) if (ac[l] > ac[l - 1] && ac[l] >= ac[l + 1]) bestAc = std::max(bestAc, ac[l]);
            for (int l = 3; l <= P && !lag; l++) if (ac[l] > ac[l - 1] && ac[l] >= ac[l + 1] && ac[l] >= 0.6 * bestAc) lag = l;
            double period = 0, re = 0, im = 0;
            if (lag && bestAc > 0.2 * ac[0]) {
                double d = ac[lag - 1] - 2 * ac[lag] + ac[lag + 1];
                period = lag + (d < 0 ? 0.5 * (ac[lag - 1] - ac[lag + 1]) / d : 0);
                // phase of the ridges at the block's centre: profile ~ cos(2πt/period + phase)
                for (int t = 0; t <= 2 * P; t++) if (cnt[t]) { re += (prof[t] - pm) * std::cos(2 * M_PI * (t - P) / period); im -= (prof[t] - pm) * std::sin(2 * M_PI * (t - P) / period); }
            }
            int8_t* f = &s.feat[4 + 4 * ((size_t)by * gw + bx)];
            f[0] = (int8_t)std::lround(127 * c / norm); f[1] = (int8_t)std::lround(127 * sn / norm);
            f[2] = (int8_t)std::min(127L, std::lround(period * 4)); f[3] = (int8_t)std::lround(127 * std::atan2(im, re) / M_PI);
            if (f[0] || f[1]) ridges++;
            else f[2] = f[3] = 0;
        }
    if (!ridges) return BLANK_IMAGE;
    s.quality = (int)std::min(100L, std::lround(100.0 * ridges / ((double)gw * gh)));
    s.width = w; s.height = h;
    return OK;
}

int fieldWidth(const Sample& a) { return a.feat.size() < 4 ? 0 : (uint8_t)a.feat[0] | (uint8_t)a.feat[1] << 8; }
int fieldHeight(const Sample& a) { return a.feat.size() < 4 ? 0 : (uint8_t)a.feat[2] | (uint8_t)a.feat[3] << 8; }

// Similarity (0..1000). Alignment: the fields are overlaid at every shift of up to SEARCH blocks, and on
// each ridge block of both the orientations agree by cos 2Δθ, lowered when the periods differ by more
// than a tenth; an overlay sharing less than half of the smaller ridge area counts in proportion. At
// the best overlay the ridges themselves are compared: for the pixel shift (up to a block each way)
// that fits best, the mean cos of each block's phase difference from the one that shift predicts. The
// score is the product of the two agreements.
int score(const Sample& a, const Sample& b) {
    int aw = fieldWidth(a), ah = fieldHeight(a), bw = fieldWidth(b), bh = fieldHeight(b);
    if (!aw || !ah || !bw || !bh || a.feat.size() != 4 + 4 * (size_t)aw * ah || b.feat.size() != 4 + 4 * (size_t)bw * bh) return 0;
    auto at = [](const Sample& s, int w, int x, int y) { return &s.feat[4 + 4 * ((size_t)y * w + x)]; };
    int na = 0, nb = 0;
    for (size_t i = 4; i < a.feat.size(); i += 4) na += a.feat[i] || a.feat[i + 1];
    for (size_t i = 4; i < b.feat.size(); i += 4) nb += b.feat[i] || b.feat[i + 1];
    if (!na || !nb) return 0;
    double best = 0; int bx = 0, by = 0;
    for (int oy = -SEARCH; oy <= SEARCH; oy++)
        for (int ox = -SEARCH; ox <= SEARCH; ox++) {
            double sum = 0; int n = 0;
            for (int y = std::max(0, -oy); y < ah && y + oy < bh; y++)
                for (int x = std::max(0, -ox); x < aw && x + ox < bw; x++) {
                    const int8_t *p = at(a, aw, x, y), *q = at(b, bw, x + ox, y + oy);
                    if (!(p[0] || p[1]) || !(q[0] || q[1])) continue;
                    double o = (p[0] * q[0] + p[1] * q[1]) / (std::hypot(p[0], p[1]) * std::hypot(q[0], q[1]));
                    if (o > 0 && p[2] && q[2]) o *= std::max(0.0, 1 - 4 * std::max(0.0, 1 - (double)std::min(p[2], q[2]) / std::max(p[2], q[2]) - 0.1));
                    sum += o; n++;
                }
            double v = n ? sum / n * std::min(1.0, 2.0 * n / std::min(na, nb)) : 0;
            if (v > best) { best = v; bx = ox; by = oy; }
        }
    // blocks of the best overlay with a period on both sides: how their phase difference moves with a
    // shift across (a, b) and a turn about the middle of a (c), and the difference itself (d)
    struct Pair { double a, b, c, d; };
    std::vector<Pair> pairs;
    for (int y = std::max(0, -by); y < ah && y + by < bh; y++)
        for (int x = std::max(0, -bx); x < aw && x + bx < bw; x++) {
            const int8_t *p = at(a, aw, x, y), *q = at(b, bw, x + bx, y + by);
            if (!p[2] || !q[2]) continue;
            double ta = std::atan2(p[1], p[0]) / 2, tb = std::atan2(q[1], q[0]) / 2, pb = q[3];
            if (std::cos(ta - tb) < 0) pb = -pb; // the same normal, taken the other way
            double w = 2 * M_PI / ((p[2] + q[2]) / 8.0), nx = std::cos(ta), ny = std::sin(ta);
            pairs.push_back({w * nx, w * ny, w * BLOCK * ((x - aw / 2.0) * ny - (y - ah / 2.0) * nx), (pb - p[3]) * M_PI / 127});
        }
    // the fine shift (up to half a block each way) and turn (up to ROTATION degrees) that fit the phases best
    double ridges = 0;
    for (int r = -ROTATION; r <= ROTATION && pairs.size() >= 8; r++)
        for (int ey = -BLOCK / 2; ey <= BLOCK / 2; ey++)
            for (int ex = -BLOCK / 2; ex <= BLOCK / 2; ex++) {
                double sum = 0, t = r * M_PI / 180;
                for (auto& p : pairs) sum += std::cos(p.d + ex * p.a + ey * p.b + t * p.c);
                ridges = std::max(ridges, sum / pairs.size());
            }
    return (int)std::lround(best * ridges * 1000);
}

// best score between two lists; bestIndex is the index in b
int bestOf(const std::vector<Sample>& a, const std::vector<Sample>& b, int* bestIndex = nullptr, int* matching = nullptr) {
    int best = 0, idx = -1, count = 0, thr = param(1);
    for (auto& x : a) {
        int fb = 0;
        for (size_t j = 0; j < b.size(); j++) {
            int s = score(x, b[j]);
            if (s > best) { best = s; idx = (int)j; }
            fb = std::max(fb, s);
        }
        if (fb >= thr) count++;
    }
    if (bestIndex) *bestIndex = idx;
    if (matching) *matching = count;
    return best;
}

// BMP (8-bit palette or 24/32-bit) to grey raw
bool bmpToRaw(const uint8_t* d, long len, std::vector<uint8_t>& out, int& w, int& h) {
    if (!d || len < 54 || d[0] != 'B' || d[1] != 'M') return false;
    auto u32 = [&](int o) { uint32_t v; memcpy(&v, d + o, 4); return v; };
    auto u16 = [&](int o) { uint16_t v; memcpy(&v, d + o, 2); return v; };
    uint32_t off = u32(10); int32_t bw = (int32_t)u32(18), bh = (int32_t)u32(22); int bpp = u16(28);
    if (bw <= 0 || bh == 0 || (bpp != 8 && bpp != 24 && bpp != 32)) return false;
    bool topDown = bh < 0; if (topDown) bh = -bh;
    long stride = ((long)bw * bpp / 8 + 3) & ~3L;
    if ((long)off + stride * bh > len) return false;
    w = bw; h = bh; out.assign((size_t)w * h, 0);
    const uint8_t* pal = d + 14 + u32(14);
    for (int y = 0; y < h; y++) {
        const uint8_t* row = d + off + stride * (topDown ? y : h - 1 - y);
        for (int x = 0; x < w; x++) {
            int v;
            if (bpp == 8) { const uint8_t* p = pal + 4 * row[x]; v = (p[0] + p[1] + p[2]) / 3; }
            else { const uint8_t* p = row + x * bpp / 8; v = (p[0] + p[1] + p[2]) / 3; }
            out[(size_t)y * w + x] = (uint8_t)v;
        }
    }
    return true;
}

std::vector<uint8_t> rawToBmp(const uint8_t* raw, int w, int h) {
    long stride = (w + 3) & ~3L, size = 54 + 1024 + stride * h;
    std::vector<uint8_t> b(size, 0);
    auto p32 = [&](int o, uint32_t v) { memcpy(&b[o], &v, 4); };
    auto p16 = [&](int o, uint16_t v) { memcpy(&b[o], &v, 2); };
    b[0] = 'B'; b[1] = 'M'; p32(2, (uint32_t)size); p32(10, 54 + 1024); p32(14, 40); p32(18, w); p32(22, h);
    p16(26, 1); p16(28, 8); p32(34, (uint32_t)(stride * h)); p32(46, 256);
    for (int i = 0; i < 256; i++) { b[54 + 4 * i] = b[55 + 4 * i] = b[56 + 4 * i] = (uint8_t)i; }
    for (int y = 0; y < h; y++) memcpy(&b[54 + 1024 + stride * (h - 1 - y)], raw + (long)y * w, w);
    return b;
}

bool readFile(const char* name, std::vector<uint8_t>& out) {
    if (!name) return false;
    FILE* f = fopen(name, "rb");
    if (!f) return false;
    uint8_t buf[65536]; size_t n;
    while ((n = fread(buf, 1, sizeof buf, f)) > 0) out.insert(out.end(), buf, buf + n);
    fclose(f);
    return true;
}

bool writeFile(const char* name, const std::vector<uint8_t>& d) {
    FILE* f = name ? fopen(name, "wb") : nullptr;
    if (!f) return false;
    fwrite(d.data(), 1, d.size(), f);
    fclose(f);
    return true;
}

// --- serialisation: [magic][total length][format][kind counts][samples...][tags][custom] ---
struct Writer {
    std::vector<uint8_t> b;
    void u8(int v) { b.push_back((uint8_t)v); }
    void u32(uint32_t v) { for (int i = 0; i < 4; i++) b.push_back((uint8_t)(v >> (8 * i))); }
    void bytes(const void* p, size_t n) { b.insert(b.end(), (const uint8_t*)p, (const uint8_t*)p + n); }
    void str(const std::string& s) { u32((uint32_t)s.size()); bytes(s.data(), s.size()); }
};
struct Reader {
    const uint8_t* p; size_t n, i = 0; bool ok = true;
    bool need(size_t k) { if (i + k > n) ok = false; return ok; }
    int u8() { return need(1) ? p[i++] : 0; }
    uint32_t u32() { if (!need(4)) return 0; uint32_t v = 0; for (int k = 0; k < 4; k++) v |= (uint32_t)p[i++] << (8 * k); return v; }
    std::string str() { uint32_t l = u32(); if (!need(l)) return ""; std::string s((const char*)p + i, l); i += l; return s; }
};

void writeSamples(Writer& w, const std::vector<Sample>& v, bool images) {
    w.u32((uint32_t)v.size());
    for (auto& s : v) {
        w.u8(s.pos); w.u8(s.quality); w.u32((uint32_t)s.feat.size()); w.bytes(s.feat.data(), s.feat.size());
        bool img = images && !s.raw.empty();
        w.u8(img); if (img) { w.u32(s.width); w.u32(s.height); w.bytes(s.raw.data(), s.raw.size()); }
    }
}
bool readSamples(Reader& r, std::vector<Sample>& v) {
    uint32_t n = r.u32();
    if (!r.ok || n > 1000) return false;
    for (uint32_t k = 0; k < n; k++) {
        Sample s; s.pos = r.u8(); s.quality = r.u8(); uint32_t f = r.u32();
        if (!r.ok || f > 65536 || !r.need(f)) return false;
        s.feat.assign((const int8_t*)r.p + r.i, (const int8_t*)r.p + r.i + f); r.i += f;
        if (r.u8()) {
            s.width = (int)r.u32(); s.height = (int)r.u32();
            size_t sz = (size_t)s.width * s.height;
            if (!r.ok || !r.need(sz)) return false;
            s.raw.assign(r.p + r.i, r.p + r.i + sz); r.i += sz;
        }
        v.push_back(s);
    }
    return r.ok;
}

std::vector<uint8_t> serialize(const User& u, int format, bool whole, bool images) {
    Writer w; w.u32(MAGIC); w.u32(0); w.u8(format); w.u8(whole);
    writeSamples(w, u.fp, images);
    if (whole) {
        writeSamples(w, u.face, images); writeSamples(w, u.iris, images);
        w.u32((uint32_t)u.stags.size()); for (auto& t : u.stags) { w.str(t.first); w.str(t.second); }
        w.u32((uint32_t)u.itags.size()); for (auto& t : u.itags) { w.str(t.first); w.u32((uint32_t)t.second); }
        w.u32((uint32_t)u.custom.size()); w.bytes(u.custom.data(), u.custom.size());
    }
    uint32_t len = (uint32_t)w.b.size(); memcpy(&w.b[4], &len, 4);
    return w.b;
}

// format < 0: any; the template's own length is in its header (ImportUserTemplate hands only a pointer)
int deserialize(const uint8_t* p, User& out, int format) {
    if (!p) return NULL_PARAM;
    uint32_t magic, len; memcpy(&magic, p, 4); memcpy(&len, p + 4, 4);
    if (magic != MAGIC || len < 10 || len > (64u << 20)) return BAD_TEMPLATE;
    Reader r{p, len}; r.i = 8;
    int f = r.u8(); bool whole = r.u8();
    if (format >= 0 && f != format) return BAD_FORMAT;
    User u;
    if (!readSamples(r, u.fp)) return BAD_TEMPLATE;
    if (whole) {
        if (!readSamples(r, u.face) || !readSamples(r, u.iris)) return BAD_TEMPLATE;
        uint32_t n = r.u32(); for (uint32_t k = 0; r.ok && k < n; k++) { std::string a = r.str(); u.stags[a] = r.str(); }
        n = r.u32(); for (uint32_t k = 0; r.ok && k < n; k++) { std::string a = r.str(); u.itags[a] = (int)r.u32(); }
        n = r.u32(); if (r.need(n)) { u.custom.assign(p + r.i, p + r.i + n); r.i += n; }
        if (!r.ok) return BAD_TEMPLATE;
    }
    out = u;
    return OK;
}

int copyOut(const std::vector<uint8_t>& d, void* dst, int* length) {
    if (!length) return NULL_PARAM;
    if (!dst) { *length = (int)d.size(); return OK; }
    if (*length < (int)d.size()) { *length = (int)d.size(); return BAD_PARAM; }
    memcpy(dst, d.data(), d.size()); *length = (int)d.size();
    return OK;
}

// 1:N search: candidates at or above the threshold, best first, up to the candidates count
int search(const User& probe, int index, const std::vector<std::pair<int, const User*>>& gallery, int* ids, int* bestIndexes, int* scores, bool face = false) {
    const std::vector<Sample>& src = face ? probe.face : probe.fp;
    if (src.empty()) return face ? NO_FACES : NO_FINGERPRINT;
    std::vector<Sample> one;
    if (index >= 0) { if (index >= (int)src.size()) return BAD_INDEX; one.push_back(src[index]); }
    const std::vector<Sample>& pr = index >= 0 ? one : src;
    struct Hit { int id, s, bi; };
    std::vector<Hit> hits;
    int thr = param(1);
    for (auto& g : gallery) {
        int bi = -1, s = bestOf(pr, face ? g.second->face : g.second->fp, &bi);
        if (s >= thr) hits.push_back({g.first, s, bi});
    }
    std::stable_sort(hits.begin(), hits.end(), [](const Hit& a, const Hit& b) { return a.s > b.s; });
    int n = param(0);
    for (int k = 0; k < n; k++) {
        bool h = k < (int)hits.size();
        if (ids) ids[k] = h ? hits[k].id : 0;
        if (scores) scores[k] = h ? hits[k].s : 0;
        if (bestIndexes) bestIndexes[k] = h ? hits[k].bi : -1;
    }
    return OK;
}

std::vector<std::pair<int, const User*>> all() {
    std::vector<std::pair<int, const User*>> g;
    for (auto& e : con().db) g.push_back({e.first, &e.second});
    return g;
}
std::vector<std::pair<int, const User*>> selection(int n, const int* sel) {
    std::vector<std::pair<int, const User*>> g;
    for (int k = 0; sel && k < n; k++) { auto it = con().db.find(sel[k]); if (it != con().db.end()) g.push_back({it->first, &it->second}); }
    return g;
}
// queries: "" / "*" select all; "id=N" or "id in (a,b)" select ids; "tag=value" selects by string tag
bool query(const char* q, std::vector<std::pair<int, const User*>>& g) {
    std::string s = q ? q : "";
    s.erase(std::remove(s.begin(), s.end(), ' '), s.end());
    if (s.empty() || s == "*") { g = all(); return true; }
    size_t eq = s.find('=');
    if (eq == std::string::npos || eq == 0) return false;
    std::string k = s.substr(0, eq), v = s.substr(eq + 1);
    if (v.size() > 1 && v.front() == '\'' && v.back() == '\'') v = v.substr(1, v.size() - 2);
    for (auto& e : con().db) {
        bool m = k == "id" ? std::to_string(e.first) == v
               : (e.second.stags.count(k) && e.second.stags.at(k) == v) || (e.second.itags.count(k) && std::to_string(e.second.itags.at(k)) == v);
        if (m) g.push_back({e.first, &e.second});
    }
    return true;
}

std::vector<Sample>* kind(User* u, int k) { return k == 0 ? &u->fp : k == 1 ? &u->face : &u->iris; }

int addRaw(void* user, int kindIdx, int pos, const uint8_t* raw, int w, int h, int setIndex) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    User* u = U(user); if (!u) return BAD_USER;
    Sample s; int e = extract(raw, w, h, s); if (e) return e;
    s.pos = pos;
    if (kindIdx == 0 && param(5)) s.raw.assign(raw, raw + (long)w * h);
    auto& v = *kind(u, kindIdx);
    if (setIndex < 0) v.push_back(s);
    else { if (setIndex >= (int)v.size()) return BAD_INDEX; v[setIndex] = s; }
    return OK;
}
int addImage(void* user, int kindIdx, int pos, const uint8_t* img, int len, int setIndex) {
    std::vector<uint8_t> raw; int w, h;
    if (!img) return NULL_PARAM;
    if (!bmpToRaw(img, len, raw, w, h)) return BAD_FORMAT;
    return addRaw(user, kindIdx, pos, raw.data(), w, h, setIndex);
}
int addFile(void* user, int kindIdx, int pos, const char* file, int setIndex) {
    std::vector<uint8_t> d; if (!readFile(file, d)) return FILE_ERR;
    return addImage(user, kindIdx, pos, d.data(), (int)d.size(), setIndex);
}
int addTemplate(void* user, int kindIdx, const uint8_t* t, int len, int setIndex) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    User* u = U(user); if (!u) return BAD_USER;
    if (!t || len < 2) return NULL_PARAM;
    Sample s; s.pos = t[0]; s.quality = t[1]; s.feat.assign((const int8_t*)t + 2, (const int8_t*)t + len);
    if (s.feat.size() != 4 + 4 * (size_t)fieldWidth(s) * fieldHeight(s)) return BAD_TEMPLATE;
    auto& v = *kind(u, kindIdx);
    if (setIndex < 0) v.push_back(s);
    else { if (setIndex >= (int)v.size()) return BAD_INDEX; v[setIndex] = s; }
    return OK;
}
int getTemplate(void* user, int kindIdx, int index, uint8_t* out, int* length) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    User* u = U(user); if (!u) return BAD_USER;
    auto& v = *kind(u, kindIdx);
    if (index < 0 || index >= (int)v.size()) return BAD_INDEX;
    std::vector<uint8_t> d{(uint8_t)v[index].pos, (uint8_t)v[index].quality};
    d.insert(d.end(), v[index].feat.begin(), v[index].feat.end());
    return copyOut(d, out, length);
}
int removeAt(void* user, int kindIdx, int index) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    User* u = U(user); if (!u) return BAD_USER;
    auto& v = *kind(u, kindIdx);
    if (index < 0 || index >= (int)v.size()) return BAD_INDEX;
    v.erase(v.begin() + index);
    return OK;
}
int countOf(void* user, int kindIdx, int* count) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    User* u = U(user); if (!u) return BAD_USER;
    if (!count) return NULL_PARAM;
    *count = (int)kind(u, kindIdx)->size();
    return OK;
}
int qualityOf(void* user, int kindIdx, int index, int* q) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    User* u = U(user); if (!u) return BAD_USER;
    auto& v = *kind(u, kindIdx);
    if (index < 0 || index >= (int)v.size()) return BAD_INDEX;
    if (!q) return NULL_PARAM;
    *q = v[index].quality;
    return OK;
}
int matchTwo(void* a, int ia, void* b, int ib, int kindIdx, int* sc) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    User *u = U(a), *v = U(b); if (!u || !v) return BAD_USER;
    auto &x = *kind(u, kindIdx), &y = *kind(v, kindIdx);
    if (ia < 0 || ia >= (int)x.size() || ib < 0 || ib >= (int)y.size()) return BAD_INDEX;
    if (sc) *sc = score(x[ia], y[ib]);
    return OK;
}
int matchStored(void* user, int index, int id, int kindIdx, int* bestIndex, int* sc) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    User* u = U(user); if (!u) return BAD_USER;
    auto& x = *kind(u, kindIdx);
    if (index < 0 || index >= (int)x.size()) return BAD_INDEX;
    auto it = con().db.find(id); if (it == con().db.end()) return NON_EXISTING_ID;
    int bi = -1, s = bestOf({x[index]}, *kind(&it->second, kindIdx), &bi);
    if (bestIndex) *bestIndex = bi;
    if (sc) *sc = s;
    return OK;
}

} // namespace

// ---- module ----
API int IEngine_InitModule() { std::lock_guard<std::recursive_mutex> l(mtx); initialized = true; return OK; }
API int IEngine_InitClient(const char*) { return IEngine_InitModule(); }
API int IEngine_TerminateModule() { std::lock_guard<std::recursive_mutex> l(mtx); initialized = false; return OK; }
// licence: the stand-in holds no licence and grants none
API int IEngine_InitWithLicense(const uint8_t*, int) { return BAD_LICENSE; }
API int IEngine_InitWithChallenge(uint8_t*, int* size, const uint8_t*, int) { if (size) *size = 0; return BAD_LICENSE; }
API int IEngine_CheckLicense() { return BAD_LICENSE; }
API int IEngine_ReloadLicense() { return BAD_LICENSE; }
API int IEngine_GetLicenseInformation(void*, int*, void*, int*, int* userLimit, int* clientLimit, int* y, int* m, int* d, void*) {
    if (userLimit) *userLimit = 0; if (clientLimit) *clientLimit = 0; if (y) *y = 0; if (m) *m = 0; if (d) *d = 0;
    return BAD_LICENSE;
}
API int IEngine_GetLicenseValue(const char*, uint8_t*, int* len) { if (len) *len = 0; return BAD_LICENSE; }
API int IEngine_GetHardwareId(void*, int* len) { if (len) *len = 0; return BAD_LICENSE; }
API int IEngine_GetUserLimit(int* limit) { if (limit) *limit = 0; return BAD_LICENSE; }
API int IEngine_ReloadConfig() { return OK; }
API int IEngine_GetAccessMode(int* mode) { if (!mode) return NULL_PARAM; *mode = 0; return OK; }
API int IEngine_SetLogFile(const char*) { return OK; }
API int IEngine_SetCryptKey(const uint8_t*) { return OK; }
API int IEngine_SetPtrParameter(int, void*) { return NOT_IMPLEMENTED; }
API const char* IEngine_GetProductString() { return "idkit stand-in (memory engine)"; }
API const char* IEngine_GetServiceState(int* err) { if (err) *err = 0; return initialized ? "running" : "stopped"; }

API const char* IEngine_GetErrorMsg(int code) {
    switch (code) {
        case OK: return "No error";
        case BAD_PARAM: return "Bad parameter";
        case NO_FINGERPRINT: return "No fingerprint";
        case BLANK_IMAGE: return "Blank image";
        case BAD_IMAGE: return "Bad image";
        case INIT: return "Module not initialized";
        case FILE_ERR: return "File error";
        case BAD_USER: return "Bad user";
        case BAD_INDEX: return "Bad index";
        case NULL_PARAM: return "Null parameter";
        case NON_EXISTING_ID: return "Non existing id";
        case DUPLICATE_ID: return "Duplicate id";
        case BAD_USER_ID: return "Bad user id";
        case BAD_LICENSE: return "No valid licence";
        case BAD_FORMAT: return "Bad format";
        case BAD_VALUE: return "Bad value";
        case BAD_TEMPLATE: return "Bad template";
        case QUERY_SYNTAX: return "Query syntax error";
        case SMALL_IMAGE: return "Image too small";
        case NOT_IMPLEMENTED: return "Not implemented";
        case NO_FACES: return "No faces";
        case NO_IRIS: return "No iris";
        case CON_TYPE: return "Unsupported connection type";
        default: return "Error";
    }
}

// ---- connections ----
API void* IEngine_InitConnection() {
    std::lock_guard<std::recursive_mutex> l(mtx);
    if (!initialized) return nullptr;
    Connection* c = new Connection(); connections.insert(c); return c;
}
API int IEngine_SelectConnection(void* c) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    if (c == nullptr) { current = nullptr; return OK; }
    if (!connections.count((Connection*)c)) return BAD_PARAM;
    current = (Connection*)c; return OK;
}
API int IEngine_CloseConnection(void* c) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    if (!connections.erase((Connection*)c)) return BAD_PARAM;
    if (current == c) current = nullptr;
    delete (Connection*)c; return OK;
}
API int IEngine_Connect(const char* s) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    if (!initialized) return INIT;
    std::string cs = s ? s : "";
    if (cs.find("Type=Memory") == std::string::npos) return CON_TYPE;
    con().connected = true; con().db.clear();
    return OK;
}
API int IEngine_GetParameter(int p, int* v) { std::lock_guard<std::recursive_mutex> l(mtx); if (!v) return NULL_PARAM; *v = param(p); return OK; }
API int IEngine_SetParameter(int p, int v) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    if ((p == 0 && (v < 1 || v > 1000)) || (p == 1 && v < 0)) return BAD_VALUE;
    if (p == 8 || p == 14 || p == 15 || p == 25) globalParams[p] = v; else con().params[p] = v;
    return OK;
}

// ---- users ----
API void* IEngine_InitUser() { std::lock_guard<std::recursive_mutex> l(mtx); if (!initialized) return nullptr; User* u = new User(); users.insert(u); return u; }
API int IEngine_FreeUser(void* u) { std::lock_guard<std::recursive_mutex> l(mtx); if (!users.erase((User*)u)) return BAD_USER; delete (User*)u; return OK; }
API int IEngine_ClearUser(void* u) { std::lock_guard<std::recursive_mutex> l(mtx); User* x = U(u); if (!x) return BAD_USER; *x = User(); return OK; }
API int IEngine_CopyUser(void* src, void* dst, bool withImages) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    User *s = U(src), *d = U(dst); if (!s || !d) return BAD_USER;
    *d = *s;
    if (!withImages) { d->stags.clear(); d->itags.clear(); d->custom.clear(); for (auto& f : d->fp) f.raw.clear(); }
    return OK;
}

API int IEngine_AddFingerprint(void* u, int pos, const uint8_t* img, int len) { return addImage(u, 0, pos, img, len, -1); }
API int IEngine_AddFingerprintRAW(void* u, int pos, const uint8_t* raw, int w, int h) { return addRaw(u, 0, pos, raw, w, h, -1); }
API int IEngine_AddFingerprintFromFile(void* u, int pos, const char* f) { return addFile(u, 0, pos, f, -1); }
API int IEngine_SetFingerprint(void* u, int i, int pos, const uint8_t* img, int len) { return addImage(u, 0, pos, img, len, i); }
API int IEngine_SetFingerprintRAW(void* u, int i, int pos, const uint8_t* raw, int w, int h) { return addRaw(u, 0, pos, raw, w, h, i); }
API int IEngine_SetFingerprintFromFile(void* u, int i, int pos, const char* f) { return addFile(u, 0, pos, f, i); }
API int IEngine_AddMultiScaleFingerprint(void* u, int pos, const uint8_t* img, int len, int, int, int, int) { return addImage(u, 0, pos, img, len, -1); }
// forced minutiae are not used by this engine's features: the image alone makes the template
API int IEngine_AddFingerprintWithMinutiaePoints(void* u, int pos, const uint8_t* img, int len, const uint8_t*, const void*, int) { return addImage(u, 0, pos, img, len, -1); }
API int IEngine_SetFingerprintWithMinutiaePoints(void* u, int i, int pos, const uint8_t* img, int len, const uint8_t*, const void*, int) { return addImage(u, 0, pos, img, len, i); }
API int IEngine_AddFingerprintRAWWithMinutiaePoints(void* u, int pos, const uint8_t* raw, int w, int h, const uint8_t*, const void*, int) { return addRaw(u, 0, pos, raw, w, h, -1); }
API int IEngine_SetFingerprintRAWWithMinutiaePoints(void* u, int i, int pos, const uint8_t* raw, int w, int h, const uint8_t*, const void*, int) { return addRaw(u, 0, pos, raw, w, h, i); }
API int IEngine_AddFingerprintFromUser(void* u, void* from, int i, bool withImage) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    User *d = U(u), *s = U(from); if (!d || !s) return BAD_USER;
    if (i < 0 || i >= (int)s->fp.size()) return BAD_INDEX;
    Sample x = s->fp[i]; if (!withImage) x.raw.clear(); d->fp.push_back(x); return OK;
}
API int IEngine_SetFingerprintFromUser(void* u, int di, void* from, int i, bool withImage) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    User *d = U(u), *s = U(from); if (!d || !s) return BAD_USER;
    if (i < 0 || i >= (int)s->fp.size() || di < 0 || di >= (int)d->fp.size()) return BAD_INDEX;
    Sample x = s->fp[i]; if (!withImage) x.raw.clear(); d->fp[di] = x; return OK;
}
API int IEngine_RemoveFingerprint(void* u, int i) { return removeAt(u, 0, i); }
API int IEngine_GetFingerprintCount(void* u, int* c) { return countOf(u, 0, c); }
API int IEngine_GetFingerprintQuality(void* u, int i, int* q) { return qualityOf(u, 0, i, q); }
API int IEngine_SetFingerPosition(void* u, int i, int pos) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    User* x = U(u); if (!x) return BAD_USER;
    if (i < 0 || i >= (int)x->fp.size()) return BAD_INDEX;
    x->fp[i].pos = pos; return OK;
}
API int IEngine_GetFingerPosition(void* u, int i, int* pos) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    User* x = U(u); if (!x) return BAD_USER;
    if (i < 0 || i >= (int)x->fp.size()) return BAD_INDEX;
    if (!pos) return NULL_PARAM;
    *pos = x->fp[i].pos; return OK;
}
API int IEngine_FingerprintImageExists(void* u, int i, int* exists) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    User* x = U(u); if (!x) return BAD_USER;
    if (i < 0 || i >= (int)x->fp.size()) return BAD_INDEX;
    if (exists) *exists = !x->fp[i].raw.empty();
    return OK;
}
API int IEngine_AttachFingerprintImage(void* u, int i, const uint8_t* img) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    User* x = U(u); if (!x) return BAD_USER;
    if (i < 0 || i >= (int)x->fp.size()) return BAD_INDEX;
    if (!img) return NULL_PARAM;
    uint32_t len; memcpy(&len, img + 2, 4);
    std::vector<uint8_t> raw; int w, h;
    if (!bmpToRaw(img, len, raw, w, h)) return BAD_FORMAT;
    x->fp[i].raw = raw; x->fp[i].width = w; x->fp[i].height = h; return OK;
}
API int IEngine_GetFingerprintImage(void* u, int i, int format, void* out, int* length) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    User* x = U(u); if (!x) return BAD_USER;
    if (i < 0 || i >= (int)x->fp.size()) return BAD_INDEX;
    if (x->fp[i].raw.empty()) { if (length) *length = 0; return OK; }
    if (format != 0) return NOT_IMPLEMENTED;
    return copyOut(rawToBmp(x->fp[i].raw.data(), x->fp[i].width, x->fp[i].height), out, length);
}
API int IEngine_SaveFingerprintImage(void* u, int i, int format, const char* file) {
    int len = 0, e = IEngine_GetFingerprintImage(u, i, format, nullptr, &len); if (e) return e;
    if (len == 0) return BAD_IMAGE;
    std::vector<uint8_t> d(len); e = IEngine_GetFingerprintImage(u, i, format, d.data(), &len); if (e) return e;
    return writeFile(file, d) ? OK : FILE_ERR;
}
// this engine finds no minutiae nor cores: its features are the ridge field of blocks
API int IEngine_GetMinutiaePoints(void* u, int i, int* count, void*) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    User* x = U(u); if (!x) return BAD_USER;
    if (i < 0 || i >= (int)x->fp.size()) return BAD_INDEX;
    if (count) *count = 0; return OK;
}
API int IEngine_GetDeltasAndCores(void* u, int i, int* count, void* pts) { return IEngine_GetMinutiaePoints(u, i, count, pts); }
API int IEngine_GetMinutiaeImage(void* u, int i, int format, void* out, int* length) { return IEngine_GetFingerprintImage(u, i, format, out, length); }
API int IEngine_SaveMinutiaeImage(void* u, int i, int format, const char* file) { return IEngine_SaveFingerprintImage(u, i, format, file); }
API int IEngine_GetIntermediateImages(const uint8_t*, int, int, void*, void*, void*, int* bw, int* bh, void*) { if (bw) *bw = 0; if (bh) *bh = 0; return NOT_IMPLEMENTED; }
API int IEngine_GetFingerprintClass(const uint8_t* img, int len, int* cls) {
    std::vector<uint8_t> raw; int w, h;
    if (!bmpToRaw(img, len, raw, w, h)) return BAD_FORMAT;
    if (cls) *cls = 0; // unknown class
    return OK;
}
API int IEngine_GetFingerprintPresence(const uint8_t* img, int len, int* presence) {
    std::vector<uint8_t> raw; int w, h;
    if (!bmpToRaw(img, len, raw, w, h)) return BAD_FORMAT;
    Sample s; int e = extract(raw.data(), w, h, s);
    if (presence) *presence = e == OK ? s.quality : 0;
    return e == BLANK_IMAGE ? OK : e;
}

API int IEngine_SetCustomData(void* u, const uint8_t* d, int len) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    User* x = U(u); if (!x) return BAD_USER;
    if (len < 0 || (!d && len > 0)) return NULL_PARAM;
    x->custom.assign(d, d + len); return OK;
}
API int IEngine_GetCustomData(void* u, void* out, int* length) { std::lock_guard<std::recursive_mutex> l(mtx); User* x = U(u); if (!x) return BAD_USER; return copyOut(x->custom, out, length); }

// ---- tags ----
API int IEngine_SetStringTag(void* u, const char* n, const char* v) { std::lock_guard<std::recursive_mutex> l(mtx); User* x = U(u); if (!x) return BAD_USER; if (!n || !v) return NULL_PARAM; x->itags.erase(n); x->stags[n] = v; return OK; }
API int IEngine_SetIntTag(void* u, const char* n, int v) { std::lock_guard<std::recursive_mutex> l(mtx); User* x = U(u); if (!x) return BAD_USER; if (!n) return NULL_PARAM; x->stags.erase(n); x->itags[n] = v; return OK; }
API int IEngine_GetStringTag(void* u, const char* n, char* out, int* length) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    User* x = U(u); if (!x) return BAD_USER;
    if (!n) return NULL_PARAM;
    auto it = x->stags.find(n); if (it == x->stags.end()) return BAD_PARAM;
    std::vector<uint8_t> d(it->second.begin(), it->second.end()); d.push_back(0);
    return copyOut(d, out, length);
}
API int IEngine_GetIntTag(void* u, const char* n, int* v) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    User* x = U(u); if (!x) return BAD_USER;
    if (!n || !v) return NULL_PARAM;
    auto it = x->itags.find(n); if (it == x->itags.end()) return BAD_PARAM;
    *v = it->second; return OK;
}
API int IEngine_ClearTag(void* u, const char* n) { std::lock_guard<std::recursive_mutex> l(mtx); User* x = U(u); if (!x) return BAD_USER; if (!n) return NULL_PARAM; x->stags.erase(n); x->itags.erase(n); return OK; }
API int IEngine_HasTag(void* u, const char* n, int* p) { std::lock_guard<std::recursive_mutex> l(mtx); User* x = U(u); if (!x) return BAD_USER; if (!n || !p) return NULL_PARAM; *p = x->stags.count(n) || x->itags.count(n); return OK; }
API int IEngine_GetTagCount(void* u, int* c) { std::lock_guard<std::recursive_mutex> l(mtx); User* x = U(u); if (!x) return BAD_USER; if (!c) return NULL_PARAM; *c = (int)(x->stags.size() + x->itags.size()); return OK; }
API int IEngine_GetTagName(void* u, int off, char* out, int* length) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    User* x = U(u); if (!x) return BAD_USER;
    std::vector<std::string> names; for (auto& t : x->stags) names.push_back(t.first); for (auto& t : x->itags) names.push_back(t.first);
    if (off < 0 || off >= (int)names.size()) return BAD_INDEX;
    std::vector<uint8_t> d(names[off].begin(), names[off].end()); d.push_back(0);
    return copyOut(d, out, length);
}

// ---- templates ----
API int IEngine_ExportUserTemplate(void* u, int format, void* out, int* length) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    User* x = U(u); if (!x) return BAD_USER;
    if (x->fp.empty()) return NO_FINGERPRINT;
    if (format < 0 || format > 5) return BAD_FORMAT;
    return copyOut(serialize(*x, format, false, false), out, length);
}
API int IEngine_ImportUserTemplate(void* u, int format, const uint8_t* t) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    User* x = U(u); if (!x) return BAD_USER;
    User in; int e = deserialize(t, in, format); if (e) return e;
    x->fp.insert(x->fp.end(), in.fp.begin(), in.fp.end()); // templates add to the fingerprints already held
    return OK;
}
API int IEngine_ExportCompactTemplate(void* u, int i, int maxSize, void* out, int* length) {
    int len = 0, e = getTemplate(u, 0, i, nullptr, &len); if (e) return e;
    if (maxSize > 0 && len > maxSize) return BAD_VALUE;
    return getTemplate(u, 0, i, (uint8_t*)out, length);
}
API int IEngine_ImportCompactTemplate(void* u, const uint8_t* t, int pos) {
    // a compact template is [position][quality][field]; its length follows from the field's size
    int e = addTemplate(u, 0, t, t ? 6 + 4 * (t[2] | t[3] << 8) * (t[4] | t[5] << 8) : 0, -1); if (e) return e;
    std::lock_guard<std::recursive_mutex> l(mtx); U(u)->fp.back().pos = pos; return OK;
}
API int IEngine_SerializeUser(void* u, bool images, void* out, int* length) { std::lock_guard<std::recursive_mutex> l(mtx); User* x = U(u); if (!x) return BAD_USER; return copyOut(serialize(*x, 0, true, images), out, length); }
API int IEngine_DeserializeUser(void* u, const uint8_t* d) { std::lock_guard<std::recursive_mutex> l(mtx); User* x = U(u); if (!x) return BAD_USER; return deserialize(d, *x, -1); }

// ---- collections ----
API void* IEngine_InitCollection() { std::lock_guard<std::recursive_mutex> l(mtx); auto* c = new std::vector<int>(); collections.insert(c); return c; }
API int IEngine_FreeCollection(void* c) { std::lock_guard<std::recursive_mutex> l(mtx); if (!collections.erase((std::vector<int>*)c)) return BAD_PARAM; delete (std::vector<int>*)c; return OK; }
API int IEngine_GetCollectionSize(void* c, int* n) { std::lock_guard<std::recursive_mutex> l(mtx); if (!collections.count((std::vector<int>*)c) || !n) return BAD_PARAM; *n = (int)((std::vector<int>*)c)->size(); return OK; }
API int IEngine_GetCollectionIDs(void* c, int* ids, int n) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    auto* v = (std::vector<int>*)c; if (!collections.count(v) || !ids) return BAD_PARAM;
    for (int k = 0; k < n && k < (int)v->size(); k++) ids[k] = (*v)[k];
    return OK;
}
API int IEngine_GetAllUserIDs(void* c) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    auto* v = (std::vector<int>*)c; if (!collections.count(v)) return BAD_PARAM;
    v->clear(); for (auto& e : con().db) v->push_back(e.first); return OK;
}
API int IEngine_GetUserIDsByQuery(void* c, const char* q) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    auto* v = (std::vector<int>*)c; if (!collections.count(v)) return BAD_PARAM;
    std::vector<std::pair<int, const User*>> g; if (!query(q, g)) return QUERY_SYNTAX;
    v->clear(); for (auto& e : g) v->push_back(e.first); return OK;
}

// ---- database ----
API int IEngine_ClearDatabase() { std::lock_guard<std::recursive_mutex> l(mtx); con().db.clear(); return OK; }
API int IEngine_GetUserCount(int* n) { std::lock_guard<std::recursive_mutex> l(mtx); if (!n) return NULL_PARAM; *n = (int)con().db.size(); return OK; }
API int IEngine_GetMemoryUsage(int* kb) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    if (!kb) return NULL_PARAM;
    long b = 0;
    for (auto& e : con().db) for (auto* v : {&e.second.fp, &e.second.face, &e.second.iris}) for (auto& x : *v) b += (long)x.feat.size() + 16;
    *kb = (int)(b / 1024); return OK;
}
API int IEngine_GetUser(void* u, int id) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    User* x = U(u); if (!x) return BAD_USER;
    auto it = con().db.find(id); if (it == con().db.end()) return NON_EXISTING_ID;
    *x = it->second; return OK;
}
API int IEngine_UserExists(int id, int* e) { std::lock_guard<std::recursive_mutex> l(mtx); if (!e) return NULL_PARAM; *e = con().db.count(id) ? 1 : 0; return OK; }
API int IEngine_GetUserIfExists(void* u, int id, int* e) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    if (!e) return NULL_PARAM;
    *e = con().db.count(id) ? 1 : 0;
    return *e ? IEngine_GetUser(u, id) : (U(u) ? OK : BAD_USER);
}
API int IEngine_RegisterUserAs(void* u, int id) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    User* x = U(u); if (!x) return BAD_USER;
    if (id <= 0) return BAD_USER_ID;
    if (x->fp.empty() && x->face.empty() && x->iris.empty()) return NO_FINGERPRINT;
    if (con().db.count(id)) return DUPLICATE_ID;
    con().db[id] = *x; return OK;
}
API int IEngine_RegisterUser(void* u, int* id) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    if (!id) return NULL_PARAM;
    int next = con().db.empty() ? 1 : con().db.rbegin()->first + 1;
    int e = IEngine_RegisterUserAs(u, next); if (!e) *id = next; return e;
}
API int IEngine_UpdateUser(void* u, int id) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    User* x = U(u); if (!x) return BAD_USER;
    auto it = con().db.find(id); if (it == con().db.end()) return NON_EXISTING_ID;
    it->second = *x; return OK;
}
API int IEngine_RemoveUser(int id) { std::lock_guard<std::recursive_mutex> l(mtx); return con().db.erase(id) ? OK : NON_EXISTING_ID; }

// ---- identification ----
API int IEngine_FindUser(void* u, int* ids, int* scores) { std::lock_guard<std::recursive_mutex> l(mtx); User* x = U(u); if (!x) return BAD_USER; return search(*x, -1, all(), ids, nullptr, scores); }
API int IEngine_FindUserInSelection(void* u, int n, const int* sel, int* ids, int* scores) { std::lock_guard<std::recursive_mutex> l(mtx); User* x = U(u); if (!x) return BAD_USER; return search(*x, -1, selection(n, sel), ids, nullptr, scores); }
API int IEngine_FindUserByQuery(void* u, const char* q, int* ids, int* scores) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    User* x = U(u); if (!x) return BAD_USER;
    std::vector<std::pair<int, const User*>> g; if (!query(q, g)) return QUERY_SYNTAX;
    return search(*x, -1, g, ids, nullptr, scores);
}
// in-memory records are user templates; their ids are their indexes in the array given
API int IEngine_FindUserInMemory(void* u, int n, const uint8_t** recs, int* ids, int* scores) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    User* x = U(u); if (!x) return BAD_USER;
    std::vector<User> mem(n > 0 ? n : 0);
    std::vector<std::pair<int, const User*>> g;
    for (int k = 0; k < n; k++) { int e = deserialize(recs ? recs[k] : nullptr, mem[k], -1); if (e) return e; g.push_back({k, &mem[k]}); }
    return search(*x, -1, g, ids, nullptr, scores);
}
API int IEngine_FindFingerprint(void* u, int i, int* ids, int* bi, int* scores) { std::lock_guard<std::recursive_mutex> l(mtx); User* x = U(u); if (!x) return BAD_USER; return search(*x, i, all(), ids, bi, scores); }
API int IEngine_FindFingerprintInSelection(void* u, int i, int n, const int* sel, int* ids, int* bi, int* scores) { std::lock_guard<std::recursive_mutex> l(mtx); User* x = U(u); if (!x) return BAD_USER; return search(*x, i, selection(n, sel), ids, bi, scores); }
API int IEngine_FindFingerprintByQuery(void* u, int i, const char* q, int* ids, int* bi, int* scores) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    User* x = U(u); if (!x) return BAD_USER;
    std::vector<std::pair<int, const User*>> g; if (!query(q, g)) return QUERY_SYNTAX;
    return search(*x, i, g, ids, bi, scores);
}
API int IEngine_FindFingerprintInMemory(void* u, int i, int n, const uint8_t** recs, int* ids, int* bi, int* scores) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    User* x = U(u); if (!x) return BAD_USER;
    std::vector<User> mem(n > 0 ? n : 0);
    std::vector<std::pair<int, const User*>> g;
    for (int k = 0; k < n; k++) { int e = deserialize(recs ? recs[k] : nullptr, mem[k], -1); if (e) return e; g.push_back({k, &mem[k]}); }
    // FindFingerprintInMemory takes -1 as the invalid id, so index 0 is a valid record
    int e = search(*x, i, g, ids, bi, scores); if (e) return e;
    for (int k = 0; k < param(0); k++) if (scores && scores[k] == 0 && ids) ids[k] = -1;
    return OK;
}

// ---- verification ----
API int IEngine_MatchUserEx(void* u, int id, int* sc, int* count) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    User* x = U(u); if (!x) return BAD_USER;
    auto it = con().db.find(id); if (it == con().db.end()) return NON_EXISTING_ID;
    int s = bestOf(x->fp, it->second.fp, nullptr, count); if (sc) *sc = s; return OK;
}
API int IEngine_MatchUsersEx(void* a, void* b, int* sc, int* count) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    User *x = U(a), *y = U(b); if (!x || !y) return BAD_USER;
    int s = bestOf(x->fp, y->fp, nullptr, count); if (sc) *sc = s; return OK;
}
API int IEngine_MatchUsersModalities(void* a, void* b, int modalities, int* sc) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    User *x = U(a), *y = U(b); if (!x || !y) return BAD_USER;
    int s = 0;
    if (modalities & 1) s = std::max(s, bestOf(x->fp, y->fp));
    if (modalities & 2) s = std::max(s, bestOf(x->face, y->face));
    if (modalities & 4) s = std::max(s, bestOf(x->iris, y->iris));
    if (sc) *sc = s; return OK;
}
API int IEngine_MatchFingerprint(void* u, int i, int id, int* bi, int* sc) { return matchStored(u, i, id, 0, bi, sc); }
API int IEngine_MatchFingerprints(void* a, int i, void* b, int j, int* sc) { return matchTwo(a, i, b, j, 0, sc); }
API int IEngine_MatchFingerprints_transformation(void* a, int i, void* b, int j, int* sc, int* dx, int* dy, uint8_t* da) {
    if (dx) *dx = 0; if (dy) *dy = 0; if (da) *da = 0;
    return matchTwo(a, i, b, j, 0, sc);
}
API int IEngine_MatchFingerprintsEx(void* a, int i, void* b, int j, int* sc, int* dx, int* dy, uint8_t* da, int* assoc, void*, void*, void*) {
    if (assoc) *assoc = 0;
    return IEngine_MatchFingerprints_transformation(a, i, b, j, sc, dx, dy, da);
}

// ---- faces ----
API int IEngine_AddFace(void* u, const uint8_t* img, int len, int, int) { return addImage(u, 1, 0, img, len, -1); }
API int IEngine_AddFaceRAW(void* u, const uint8_t* raw, int w, int h, int, int) { return addRaw(u, 1, 0, raw, w, h, -1); }
API int IEngine_AddFaceFromFile(void* u, const char* f, int, int) { return addFile(u, 1, 0, f, -1); }
API int IEngine_AddFaceRelative(void* u, const uint8_t* img, int len, float, float) { return addImage(u, 1, 0, img, len, -1); }
API int IEngine_AddFaceRAWRelative(void* u, const uint8_t* raw, int w, int h, float, float) { return addRaw(u, 1, 0, raw, w, h, -1); }
API int IEngine_AddFaceFromFileRelative(void* u, const char* f, float, float) { return addFile(u, 1, 0, f, -1); }
API int IEngine_AddFaceTemplate(void* u, const uint8_t* t, int len) { return addTemplate(u, 1, t, len, -1); }
API int IEngine_SetFace(void* u, int i, const uint8_t* img, int len, int, int) { return addImage(u, 1, 0, img, len, i); }
API int IEngine_SetFaceRAW(void* u, int i, const uint8_t* raw, int w, int h, int, int) { return addRaw(u, 1, 0, raw, w, h, i); }
API int IEngine_SetFaceRelative(void* u, int i, const uint8_t* img, int len, float, float) { return addImage(u, 1, 0, img, len, i); }
API int IEngine_SetFaceRAWRelative(void* u, int i, const uint8_t* raw, int w, int h, float, float) { return addRaw(u, 1, 0, raw, w, h, i); }
API int IEngine_SetFaceTemplate(void* u, int i, const uint8_t* t, int len) { return addTemplate(u, 1, t, len, i); }
API int IEngine_GetFaceTemplate(void* u, int i, uint8_t* t, int* len) { return getTemplate(u, 1, i, t, len); }
API int IEngine_GetFaceCount(void* u, int* c) { return countOf(u, 1, c); }
API int IEngine_RemoveFace(void* u, int i) { return removeAt(u, 1, i); }
API int IEngine_MatchFace(void* u, int i, int id, int* bi, int* sc) { return matchStored(u, i, id, 1, bi, sc); }
API int IEngine_MatchFaces(void* a, int i, void* b, int j, int* sc) { return matchTwo(a, i, b, j, 1, sc); }
API int IEngine_GetFaceQuality(void* u, int i, int* q) { return qualityOf(u, 1, i, q); }

// ---- irises ----
API int IEngine_AddIris(void* u, int pos, int, const uint8_t* img, int len, int) { return addImage(u, 2, pos, img, len, -1); }
API int IEngine_AddIrisFromFile(void* u, int pos, int, const char* f, int) { return addFile(u, 2, pos, f, -1); }
API int IEngine_AddIrisTemplate(void* u, const uint8_t* t, int len) { return addTemplate(u, 2, t, len, -1); }
API int IEngine_AddIrisRAW(void* u, int pos, int, const uint8_t* raw, int w, int h, int) { return addRaw(u, 2, pos, raw, w, h, -1); }
API int IEngine_SetIris(void* u, int i, int pos, int, const uint8_t* img, int len, int) { return addImage(u, 2, pos, img, len, i); }
API int IEngine_SetIrisRAW(void* u, int i, int pos, int, const uint8_t* raw, int w, int h, int) { return addRaw(u, 2, pos, raw, w, h, i); }
API int IEngine_SetIrisTemplate(void* u, int i, const uint8_t* t, int len) { return addTemplate(u, 2, t, len, i); }
API int IEngine_GetIrisTemplate(void* u, int i, uint8_t* t, int* len) { return getTemplate(u, 2, i, t, len); }
API int IEngine_RemoveIris(void* u, int i) { return removeAt(u, 2, i); }
API int IEngine_GetIrisCount(void* u, int* c) { return countOf(u, 2, c); }
API int IEngine_MatchIris(void* u, int i, int id, int* bi, int* sc) { return matchStored(u, i, id, 2, bi, sc); }
API int IEngine_MatchIrises(void* a, int i, void* b, int j, int* sc) { return matchTwo(a, i, b, j, 2, sc); }
API int IEngine_GetIrisQuality(void* u, int i, int* q) { return qualityOf(u, 2, i, q); }
API int IEngine_GetIrisPosition(void* u, int i, int* pos) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    User* x = U(u); if (!x) return BAD_USER;
    if (i < 0 || i >= (int)x->iris.size()) return BAD_INDEX;
    if (!pos) return NULL_PARAM;
    *pos = x->iris[i].pos; return OK;
}
API int IEngine_SetIrisPosition(void* u, int i, int pos) {
    std::lock_guard<std::recursive_mutex> l(mtx);
    User* x = U(u); if (!x) return BAD_USER;
    if (i < 0 || i >= (int)x->iris.size()) return BAD_INDEX;
    x->iris[i].pos = pos; return OK;
}

// ---- images ----
API int IEngine_ConvertBmp2RawImage(const uint8_t* img, int len, uint8_t* raw, int* w, int* h) {
    std::vector<uint8_t> r; int ww, hh;
    if (!bmpToRaw(img, len, r, ww, hh)) return BAD_FORMAT;
    if (w) *w = ww; if (h) *h = hh;
    if (raw) memcpy(raw, r.data(), r.size());
    return OK;
}
API int IEngine_ConvertRawImage2Bmp(const uint8_t* raw, int w, int h, void* out, int* length) {
    if (!raw) return NULL_PARAM;
    if (w <= 0 || h <= 0) return BAD_IMAGE;
    return copyOut(rawToBmp(raw, w, h), out, length);
}
// only BMP is read and written here
API int IEngine_ConvertImage(const uint8_t* in, int len, int format, void* out, int* outLength) {
    std::vector<uint8_t> r; int w, h;
    if (!bmpToRaw(in, len, r, w, h)) return BAD_FORMAT;
    if (format != 0) return NOT_IMPLEMENTED;
    return copyOut(rawToBmp(r.data(), w, h), out, outLength);
}
// rescales from the image's dpi to the connection's resolution (nearest neighbour)
API int IEngine_RescaleImage(const uint8_t* in, int iw, int ih, int dpi, uint8_t* out, int* ow, int* oh) {
    if (!in || !ow || !oh) return NULL_PARAM;
    if (dpi <= 0 || iw <= 0 || ih <= 0) return BAD_VALUE;
    int target = param(3), w = (int)((long)iw * target / dpi), h = (int)((long)ih * target / dpi);
    if (w <= 0 || h <= 0) return SMALL_IMAGE;
    *ow = w; *oh = h;
    if (out) for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) out[(long)y * w + x] = in[(long)(y * ih / h) * iw + x * iw / w];
    return OK;
}
