using System;

namespace NovaPDFComponent.SignaturesComponentNamespace
{
    // specifies the certificate type
    [Serializable]
    public enum CertificateType
    {
        /// <summary>
        /// User is value 0, the value of an unset CertificateType.
        /// </summary>
        User,
        System,
        File
    }
}
