/*
 * Stand-in for the native licence library Xdbmgr (Xdbmgr.dll): the two entry points the activation
 * program imports (cdecl, UTF-16 strings). It never licenses anything: it issues no registration code
 * (the caller's buffer is left as given) and refuses every licence key with code 5 (invalid licence key).
 */
#include <stdint.h>

#define EXPORT __attribute__((visibility("default")))

enum { InvalidLicenseKey = 5 };

EXPORT void GetRegistrationCode(const uint16_t *productCode, uint16_t *registrationCodeOut, int bufferSize)
{
    (void)productCode; (void)registrationCodeOut; (void)bufferSize;
}

EXPORT int Register(const uint16_t *productCode, const uint16_t *licenseKey)
{
    (void)productCode; (void)licenseKey;
    return InvalidLicenseKey;
}
