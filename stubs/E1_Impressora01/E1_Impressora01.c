/* Stand-in for the Elgin "E1_Impressora01" printer library that ImpressoraElginI9Controller P/Invokes (the
 * vendor's native DLL is not available here). Written from its callers: a network connection (tipo 3) to
 * conexao:parametro over TCP, and each call sent to the printer as ESC/POS commands (position ESC a, style
 * ESC M / ESC - / GS B / ESC E, size GS !, feed ESC d, cut GS V, QR code GS ( k). Images are printed from
 * 8-bit or 24-bit BMP files only (as GS v 0 raster); other image formats are refused (-5).
 * Return codes: 0 success, -1 not connected / connection failed, -2 connection type not supported,
 * -3 invalid parameter, -4 file not found, -5 image format not supported. */
#include <arpa/inet.h>
#include <netdb.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

#define API __attribute__((visibility("default")))

static int sock = -1;

static int enviar(const unsigned char *b, size_t n) {
    if (sock < 0) return -1;
    while (n > 0) {
        ssize_t k = send(sock, b, n, MSG_NOSIGNAL);
        if (k <= 0) return -1;
        b += k; n -= (size_t)k;
    }
    return 0;
}

API int AbreConexaoImpressora(int tipo, const char *modelo, const char *conexao, int parametro) {
    struct addrinfo dicas, *res = NULL;
    char porta[16];
    (void)modelo;
    if (tipo != 3) return -2;
    if (!conexao || parametro <= 0 || parametro > 65535) return -3;
    if (sock >= 0) { close(sock); sock = -1; }
    memset(&dicas, 0, sizeof dicas);
    dicas.ai_family = AF_INET;
    dicas.ai_socktype = SOCK_STREAM;
    snprintf(porta, sizeof porta, "%d", parametro);
    if (getaddrinfo(conexao, porta, &dicas, &res) != 0) return -1;
    sock = socket(res->ai_family, res->ai_socktype, res->ai_protocol);
    if (sock < 0 || connect(sock, res->ai_addr, res->ai_addrlen) != 0) {
        if (sock >= 0) close(sock);
        sock = -1;
        freeaddrinfo(res);
        return -1;
    }
    freeaddrinfo(res);
    const unsigned char init[] = {0x1B, 0x40};
    return enviar(init, sizeof init);
}

API int FechaConexaoImpressora(void) {
    if (sock < 0) return -1;
    close(sock);
    sock = -1;
    return 0;
}

API int ModoPadrao(void) {
    const unsigned char c[] = {0x1B, 0x40};
    return enviar(c, sizeof c);
}

API int DefinePosicao(int posicao) {
    if (posicao < 0 || posicao > 2) return -3;
    const unsigned char c[] = {0x1B, 0x61, (unsigned char)posicao};
    return enviar(c, sizeof c);
}

API int AvancaPapel(int linhas) {
    if (linhas < 0 || linhas > 255) return -3;
    const unsigned char c[] = {0x1B, 0x64, (unsigned char)linhas};
    return enviar(c, sizeof c);
}

API int Corte(int avanco) {
    if (avanco < 0 || avanco > 255) return -3;
    const unsigned char c[] = {0x1D, 0x56, 0x42, (unsigned char)avanco};
    return enviar(c, sizeof c);
}

/* stilo: 1 font B, 2 underline, 4 reverse, 8 bold; tamanho: height - 1 in the low bits, (width - 1) * 16 */
API int ImpressaoTexto(const char *dados, int posicao, int stilo, int tamanho) {
    if (!dados || posicao < 0 || posicao > 2 || stilo < 0 || stilo > 15 || tamanho < 0 || tamanho > 0x77) return -3;
    unsigned char pre[] = {0x1B, 0x61, (unsigned char)posicao, 0x1B, 0x4D, (unsigned char)(stilo & 1),
                           0x1B, 0x2D, (unsigned char)((stilo >> 1) & 1), 0x1D, 0x42, (unsigned char)((stilo >> 2) & 1),
                           0x1B, 0x45, (unsigned char)((stilo >> 3) & 1), 0x1D, 0x21, (unsigned char)tamanho};
    const unsigned char pos[] = {0x1B, 0x4D, 0, 0x1B, 0x2D, 0, 0x1D, 0x42, 0, 0x1B, 0x45, 0, 0x1D, 0x21, 0};
    if (enviar(pre, sizeof pre) || enviar((const unsigned char *)dados, strlen(dados)) || enviar(pos, sizeof pos)) return -1;
    return 0;
}

API int ImpressaoQRCode(const char *dados, int tamanho, int nivelCorrecao) {
    if (!dados || tamanho < 1 || tamanho > 16 || nivelCorrecao < 1 || nivelCorrecao > 4) return -3;
    size_t n = strlen(dados) + 3;
    const unsigned char modelo[] = {0x1D, 0x28, 0x6B, 4, 0, 0x31, 0x41, 0x32, 0};
    const unsigned char modulo[] = {0x1D, 0x28, 0x6B, 3, 0, 0x31, 0x43, (unsigned char)tamanho};
    const unsigned char nivel[] = {0x1D, 0x28, 0x6B, 3, 0, 0x31, 0x45, (unsigned char)(0x30 + nivelCorrecao - 1)};
    const unsigned char guarda[] = {0x1D, 0x28, 0x6B, (unsigned char)(n & 0xFF), (unsigned char)(n >> 8), 0x31, 0x50, 0x30};
    const unsigned char imprime[] = {0x1D, 0x28, 0x6B, 3, 0, 0x31, 0x51, 0x30};
    if (enviar(modelo, sizeof modelo) || enviar(modulo, sizeof modulo) || enviar(nivel, sizeof nivel) ||
        enviar(guarda, sizeof guarda) || enviar((const unsigned char *)dados, n - 3) || enviar(imprime, sizeof imprime)) return -1;
    return 0;
}

static unsigned u32(const unsigned char *p) { return p[0] | (p[1] << 8) | (p[2] << 16) | ((unsigned)p[3] << 24); }

/* BMP (8-bit palette or 24-bit) -> 1-bit raster, dark pixels printed */
API int ImprimeImagem(const char *path) {
    FILE *f;
    long tam;
    unsigned char *d;
    int ret = -5;
    if (!path) return -3;
    if (!(f = fopen(path, "rb"))) return -4;
    fseek(f, 0, SEEK_END);
    tam = ftell(f);
    fseek(f, 0, SEEK_SET);
    d = malloc(tam > 0 ? tam : 1);
    if (!d || fread(d, 1, tam, f) != (size_t)tam) { fclose(f); free(d); return -4; }
    fclose(f);
    if (tam >= 54 && d[0] == 'B' && d[1] == 'M') {
        unsigned off = u32(d + 10), w = u32(d + 18), bpp = d[28] | (d[29] << 8);
        int h = (int)u32(d + 22), baixoCima = h > 0;
        if (h < 0) h = -h;
        unsigned linha = ((w * bpp / 8) + 3) & ~3u, bw = (w + 7) / 8;
        if ((bpp == 8 || bpp == 24) && w > 0 && h > 0 && off + (unsigned long)linha * h <= (unsigned long)tam) {
            unsigned char *r = calloc((size_t)bw * h, 1);
            const unsigned char *pal = d + 14 + u32(d + 14);
            for (int y = 0; y < h; y++) {
                const unsigned char *row = d + off + (size_t)linha * (baixoCima ? h - 1 - y : y);
                for (unsigned x = 0; x < w; x++) {
                    const unsigned char *p = bpp == 8 ? pal + 4 * row[x] : row + 3 * x;
                    if ((p[0] + p[1] + p[2]) / 3 < 128) r[(size_t)y * bw + x / 8] |= (unsigned char)(0x80 >> (x % 8));
                }
            }
            const unsigned char cab[] = {0x1D, 0x76, 0x30, 0, (unsigned char)(bw & 0xFF), (unsigned char)(bw >> 8), (unsigned char)(h & 0xFF), (unsigned char)(h >> 8)};
            ret = (enviar(cab, sizeof cab) || enviar(r, (size_t)bw * h)) ? -1 : 0;
            free(r);
        }
    }
    free(d);
    return ret;
}
