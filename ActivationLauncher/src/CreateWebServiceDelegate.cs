/*
 * Declares a factory that produces a product registration web service client.
 */
using ActivationLauncher.ProductRegister;

namespace ActivationLauncher {
    public delegate ProdRegister CreateWebServiceDelegate();
}
