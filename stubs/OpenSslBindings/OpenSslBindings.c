/*
 * OpenSslBindings: a replacement for the maker's native library that Core.Networking's OpenSsl
 * classes call (DllImport "OpenSslBindings64"), written over Debian's libssl from the C#
 * declarations in DllImportCallsX64.cs and their callers. Built by gcc as libOpenSslBindings64.so.
 *
 * A context is an SSL_CTX. A stream is an SSL BIO: on the client an SSL BIO over a connect BIO,
 * on the server an SSL BIO over an accepted socket whose descriptor it owns from then on: the
 * read BIO closes it when the stream is freed, the write BIO leaves it, so it is closed once.
 * When the server's handshake fails, the descriptor is closed and no stream is returned.
 * A bool is a 4-byte int; PEM data comes as a pointer with no length and is read up to the end
 * marker of its first block.
 */
#include <fcntl.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/time.h>
#include <unistd.h>
#include <openssl/err.h>
#include <openssl/pem.h>
#include <openssl/ssl.h>
#include <openssl/x509.h>

static __thread char last_error[256];
static __thread int last_alert;

/* Length of the first PEM block: up to and including the dashes closing its END line. */
static int pem_length(const char *pem)
{
    const char *end = strstr(pem, "-----END ");
    if (end == NULL)
        return (int)strlen(pem);
    end = strstr(end + 9, "-----");
    return end == NULL ? (int)strlen(pem) : (int)(end + 5 - pem);
}

static BIO *pem_bio(const unsigned char *pem)
{
    return BIO_new_mem_buf(pem, pem_length((const char *)pem));
}

static X509 *read_certificate(const unsigned char *pem)
{
    BIO *bio = pem_bio(pem);
    X509 *cert = bio == NULL ? NULL : PEM_read_bio_X509(bio, NULL, NULL, NULL);
    BIO_free(bio);
    return cert;
}

static SSL *stream_ssl(BIO *stream)
{
    SSL *ssl = NULL;
    if (stream != NULL)
        BIO_get_ssl(stream, &ssl);
    return ssl;
}

static int stream_fd(BIO *stream)
{
    SSL *ssl = stream_ssl(stream);
    return ssl == NULL ? -1 : SSL_get_fd(ssl);
}

static void remember_alert(const SSL *ssl, int where, int ret)
{
    (void)ssl;
    if ((where & SSL_CB_READ_ALERT) == SSL_CB_READ_ALERT)
        last_alert = ret & 0xff;
}

static SSL_CTX *new_context(const SSL_METHOD *method)
{
    SSL_CTX *ctx = SSL_CTX_new(method);
    if (ctx != NULL)
        SSL_CTX_set_info_callback(ctx, remember_alert);
    return ctx;
}

void ossl_InitOpenSslLib(void)
{
    OPENSSL_init_ssl(OPENSSL_INIT_LOAD_SSL_STRINGS | OPENSSL_INIT_LOAD_CRYPTO_STRINGS, NULL);
}

void *ossl_CreateSslClientContext(void)
{
    SSL_CTX *ctx = new_context(TLS_client_method());
    if (ctx != NULL)
    {
        SSL_CTX_set_verify(ctx, SSL_VERIFY_PEER, NULL);
        /* Up to TLS 1.2 a server's refusal of the client certificate arrives as an alert during
           the client's handshake, where ossl_SslStreamConnect reports it. */
        SSL_CTX_set_max_proto_version(ctx, TLS1_2_VERSION);
    }
    return ctx;
}

void *ossl_CreateSslServerContext(void)
{
    return new_context(TLS_server_method());
}

void ossl_SetVerifyServerCertificate(SSL_CTX *ctx, int verify)
{
    SSL_CTX_set_verify(ctx, verify ? SSL_VERIFY_PEER : SSL_VERIFY_NONE, NULL);
}

void *ossl_FreeSslContext(SSL_CTX *ctx)
{
    if (ctx != NULL)
    {
        free(SSL_CTX_get_default_passwd_cb_userdata(ctx));
        SSL_CTX_free(ctx);
    }
    return NULL;
}

int ossl_LoadVerifyLocation(SSL_CTX *ctx, const char *caFile)
{
    return SSL_CTX_load_verify_locations(ctx, caFile, NULL) == 1;
}

int ossl_LoadCertificate(SSL_CTX *ctx, const char *cert, const char *key)
{
    return SSL_CTX_use_certificate_chain_file(ctx, cert) == 1
        && SSL_CTX_use_PrivateKey_file(ctx, key, SSL_FILETYPE_PEM) == 1
        && SSL_CTX_check_private_key(ctx) == 1;
}

/* The key password is kept as the context's password callback data; with no callback set,
   OpenSSL reads that data as the password text. */
void ossl_SetPasswordForPrivateKey(SSL_CTX *ctx, const char *password)
{
    free(SSL_CTX_get_default_passwd_cb_userdata(ctx));
    SSL_CTX_set_default_passwd_cb_userdata(ctx, password == NULL ? NULL : strdup(password));
}

int ossl_LoadCertificateWithPassword(SSL_CTX *ctx, const char *cert, const char *key, const char *pass)
{
    ossl_SetPasswordForPrivateKey(ctx, pass);
    return ossl_LoadCertificate(ctx, cert, key);
}

int ossl_LoadCertificateFromMemory(SSL_CTX *ctx, const unsigned char *cert, const unsigned char *key)
{
    X509 *x509 = read_certificate(cert);
    BIO *keyBio = pem_bio(key);
    EVP_PKEY *pkey = keyBio == NULL ? NULL
        : PEM_read_bio_PrivateKey(keyBio, NULL, NULL, SSL_CTX_get_default_passwd_cb_userdata(ctx));
    int ok = x509 != NULL && pkey != NULL
        && SSL_CTX_use_certificate(ctx, x509) == 1
        && SSL_CTX_use_PrivateKey(ctx, pkey) == 1
        && SSL_CTX_check_private_key(ctx) == 1;
    X509_free(x509);
    EVP_PKEY_free(pkey);
    BIO_free(keyBio);
    return ok;
}

int ossl_AddTrustedCaCert(SSL_CTX *ctx, const unsigned char *cert)
{
    X509 *x509 = read_certificate(cert);
    int ok = x509 != NULL && X509_STORE_add_cert(SSL_CTX_get_cert_store(ctx), x509) == 1;
    X509_free(x509);
    return ok;
}

int ossl_AddExtraChainCert(SSL_CTX *ctx, const unsigned char *cert)
{
    X509 *x509 = read_certificate(cert);
    /* On success the context owns the certificate. */
    if (x509 != NULL && SSL_CTX_add_extra_chain_cert(ctx, x509) == 1)
        return 1;
    X509_free(x509);
    return 0;
}

void ossl_SetClientCertificateRequired(SSL_CTX *ctx, const char *caFilePath)
{
    SSL_CTX_set_verify(ctx, SSL_VERIFY_PEER | SSL_VERIFY_FAIL_IF_NO_PEER_CERT, NULL);
    SSL_CTX_load_verify_locations(ctx, caFilePath, NULL);
    SSL_CTX_set_client_CA_list(ctx, SSL_load_client_CA_file(caFilePath));
}

/* Runs the server handshake on an accepted socket. On failure it gives NULL, which every stream
   call below takes as a failed stream. */
void *ossl_GetSslSocketStream(SSL_CTX *ctx, int socket)
{
    SSL *ssl = SSL_new(ctx);
    if (ssl == NULL)
    {
        close(socket);
        return NULL;
    }
    SSL_set_bio(ssl, BIO_new_socket(socket, BIO_CLOSE), BIO_new_socket(socket, BIO_NOCLOSE));
    if (SSL_accept(ssl) != 1)
    {
        SSL_free(ssl);
        return NULL;
    }
    BIO *stream = BIO_new(BIO_f_ssl());
    BIO_set_ssl(stream, ssl, BIO_CLOSE);
    return stream;
}

void *ossl_CreateSslStream(SSL_CTX *ctx)
{
    return BIO_new_ssl_connect(ctx);
}

void *ossl_GetSslFromBio(BIO *stream)
{
    return stream_ssl(stream);
}

int ossl_SslStreamSetConnectData(BIO *stream, const char *host, const char *port)
{
    return stream != NULL
        && BIO_set_conn_hostname(stream, host) == 1
        && BIO_set_conn_port(stream, port) == 1;
}

int ossl_SslStreamConnect(BIO *stream, SSL *ssl, int64_t *verifyResult, int *alertNumber)
{
    last_alert = 0;
    if (BIO_do_connect(stream) == 1)
        return 1;
    *verifyResult = SSL_get_verify_result(ssl);
    *alertNumber = last_alert;
    return 0;
}

int ossl_SslStreamVerification(BIO *stream, SSL *ssl, int64_t *verifyResult)
{
    (void)stream;
    if ((SSL_get_verify_mode(ssl) & SSL_VERIFY_PEER) == 0)
        return 1;
    X509 *peer = SSL_get1_peer_certificate(ssl);
    *verifyResult = SSL_get_verify_result(ssl);
    X509_free(peer);
    return peer != NULL && *verifyResult == X509_V_OK;
}

void ossl_Write(BIO *stream, const unsigned char *data, int offset, int length)
{
    int written = 0;
    while (stream != NULL && written < length)
    {
        int n = BIO_write(stream, data + offset + written, length - written);
        if (n <= 0)
            break;
        written += n;
    }
}

int ossl_Read(BIO *stream, unsigned char *data, int offset, int length)
{
    return stream == NULL ? -1 : BIO_read(stream, data + offset, length);
}

void *ossl_Flush(BIO *stream)
{
    if (stream != NULL)
        (void)BIO_flush(stream);
    return NULL;
}

void ossl_FreeSslBio(BIO *stream)
{
    BIO_free_all(stream);
}

const char *ossl_GetLastOpenSslError(void)
{
    unsigned long code = ERR_get_error();
    if (code == 0)
        strcpy(last_error, "no OpenSSL error reported");
    else
        ERR_error_string_n(code, last_error, sizeof(last_error));
    ERR_clear_error();
    return last_error;
}

static int set_timeout(BIO *stream, int option, int milliseconds)
{
    int fd = stream_fd(stream);
    struct timeval tv;
    tv.tv_sec = milliseconds / 1000;
    tv.tv_usec = (milliseconds % 1000) * 1000;
    return fd >= 0 && setsockopt(fd, SOL_SOCKET, option, &tv, sizeof(tv)) == 0;
}

int ossl_SetSslStremReceiveTimeout(BIO *stream, int timeout)
{
    return set_timeout(stream, SO_RCVTIMEO, timeout);
}

int ossl_SetSslStremSendTimeout(BIO *stream, int timeout)
{
    return set_timeout(stream, SO_SNDTIMEO, timeout);
}

int ossl_SetSslStreamBlockingEnabled(BIO *stream, int blocking)
{
    int fd = stream_fd(stream);
    int flags = fd < 0 ? -1 : fcntl(fd, F_GETFL);
    if (flags < 0)
        return 0;
    flags = blocking ? flags & ~O_NONBLOCK : flags | O_NONBLOCK;
    return fcntl(fd, F_SETFL, flags) == 0;
}
