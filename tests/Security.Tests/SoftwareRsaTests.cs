/*
 * Tests a 1024-bit SoftwareRsa against the platform RSA class. Keys move between the two as
 * RSAParameters or XML, and both directions of PKCS#1 v1.5 encryption and signing are checked to
 * agree. Other tests check that the raw transforms invert each other, that signatures fail after a
 * one-bit change, and that bad sizes, flags, hash kinds and public-only keys throw
 * ArgumentException.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Security.Rsa;
using Xunit;

namespace Security.Tests
{
    public class SoftwareRsaTests
    {
        /// <summary>
        /// Generated once and shared by every test; at 1024 bits each block is 128 bytes.
        /// </summary>
        private static readonly SoftwareRsa Key = NewKey();
        private static readonly byte[] Message = Encoding.UTF8.GetBytes("attack at dawn");

        private static SoftwareRsa NewKey()
        {
            SoftwareRsa rsa = new SoftwareRsa(1024);
            rsa.GenerateKey(65537);
            return rsa;
        }

        /// <summary>
        /// Copies the full private key into a platform RSA object so its results can be compared
        /// with SoftwareRsa's.
        /// </summary>
        private static RSA SystemRsa(SoftwareRsa rsa)
        {
            RSA system = RSA.Create();
            system.ImportParameters(rsa.ExportParameters(true));
            return system;
        }

        [Fact]
        public void GenerateKeyMakesAValidKeyPair()
        {
            Assert.True(Key.HasValidKeyPair());
            Assert.Equal(1024, Key.KeySize);
        }

        [Fact]
        public void Pkcs1EncryptionAgreesWithSystemRsa()
        {
            using RSA system = SystemRsa(Key);
            // The output of PadPkcs1Block must be ciphertext that the platform decrypts with
            // PKCS#1 padding, and UnpadPkcs1Block must decrypt the platform's ciphertext.
            byte[] cipher = Key.PadPkcs1Block(Message, false);
            Assert.Equal(Message, system.Decrypt(cipher, RSAEncryptionPadding.Pkcs1));
            byte[] systemCipher = system.Encrypt(Message, RSAEncryptionPadding.Pkcs1);
            Assert.Equal(Message, Key.UnpadPkcs1Block(systemCipher, false));
        }

        [Fact]
        public void ImportParametersTakesASystemKey()
        {
            using RSA system = RSA.Create(1024);
            SoftwareRsa rsa = new SoftwareRsa(1024);
            // Imports a platform-made private key and checks that it decrypts, and that its public
            // modulus and exponent are exported unchanged.
            rsa.ImportParameters(system.ExportParameters(true));
            byte[] cipher = system.Encrypt(Message, RSAEncryptionPadding.Pkcs1);
            Assert.Equal(Message, rsa.UnpadPkcs1Block(cipher, false));
            RSAParameters expected = system.ExportParameters(false);
            RSAParameters exported = rsa.ExportParameters(false);
            Assert.Equal(expected.Modulus, exported.Modulus);
            Assert.Equal(expected.Exponent, exported.Exponent);
        }

        [Fact]
        public void XmlKeyIsReadAndWrittenLikeSystemRsa()
        {
            using RSA system = RSA.Create();
            // XML is checked in both directions, and the public-only form must not contain the
            // private exponent element.
            system.FromXmlString(Key.ToXmlString(true));
            Assert.Equal(Message, system.Decrypt(Key.PadPkcs1Block(Message, false), RSAEncryptionPadding.Pkcs1));

            using RSA other = RSA.Create(1024);
            SoftwareRsa rsa = new SoftwareRsa(1024);
            rsa.FromXmlString(other.ToXmlString(true));
            Assert.True(rsa.HasValidKeyPair());
            Assert.Equal(Message, rsa.UnpadPkcs1Block(other.Encrypt(Message, RSAEncryptionPadding.Pkcs1), false));
            Assert.DoesNotContain("<D>", Key.ToXmlString(false));
        }

        [Fact]
        public void RawTransformsInvertEachOther()
        {
            byte[] x = new byte[128];
            RandomNumberGenerator.Fill(x);
            // Zeroing the first of 128 bytes keeps x below the 1024-bit modulus, so the raw round
            // trip can return it exactly.
            x[0] = 0;
            Assert.Equal(x, Key.DecryptValue(Key.EncryptValue(x)));
        }

        [Fact]
        public void HashSignaturesAgreeWithSystemRsa()
        {
            using RSA system = SystemRsa(Key);
            byte[] sha1 = SHA1.HashData(Message);
            // SignHash takes the hash algorithm as an OID string here; VerifyHash then checks a
            // signature made by the platform with MD5.
            byte[] signature = Key.SignHash(sha1, CryptoConfig.MapNameToOID("SHA1"));
            Assert.True(system.VerifyHash(sha1, signature, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));

            byte[] md5 = MD5.HashData(Message);
            byte[] systemSignature = system.SignHash(md5, HashAlgorithmName.MD5, RSASignaturePadding.Pkcs1);
            string md5Oid = CryptoConfig.MapNameToOID("MD5");
            Assert.True(Key.VerifyHash(md5, md5Oid, systemSignature));
            // Changing one bit of the hash must make the same signature fail.
            md5[0] ^= 1;
            Assert.False(Key.VerifyHash(md5, md5Oid, systemSignature));
        }

        [Fact]
        public void DataSignaturesAgreeWithSystemRsa()
        {
            using RSA system = SystemRsa(Key);
            byte[] signature = Key.SignData(Message, new SHA1CryptoServiceProvider());
            Assert.True(Key.VerifyData(Message, new SHA1CryptoServiceProvider(), signature));
            Assert.True(system.VerifyData(Message, signature, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));
            byte[] changed = (byte[])Message.Clone();
            changed[0] ^= 1;
            Assert.False(Key.VerifyData(changed, new SHA1CryptoServiceProvider(), signature));
        }

        [Fact]
        public void SignatureBranchesAndMistakes()
        {
            byte[] raw = Encoding.UTF8.GetBytes("no digest info");
            // HashKind.None signs the given bytes as they are, without a hash prefix.
            Assert.True(Key.VerifyHash(raw, Key.SignHash(raw, SoftwareRsa.HashKind.None), SoftwareRsa.HashKind.None));
            // A 16-byte value is refused for SHA-1, whose hash is 20 bytes.
            Assert.Throws<ArgumentException>(() => Key.SignHash(new byte[16], SoftwareRsa.HashKind.Sha1));
            // SHA-256 is expected to be refused both as an OID and as a hash algorithm object.
            Assert.Throws<ArgumentException>(() => Key.SignHash(new byte[32], CryptoConfig.MapNameToOID("SHA256")));
            Assert.Throws<ArgumentException>(() => Key.SignData(Message, SHA256.Create()));
        }

        [Fact]
        public void AlgorithmNamesAndFixedKeySize()
        {
            Assert.Equal("RSA-PKCS1-KeyEx", Key.KeyExchangeAlgorithm);
            Assert.Equal("http://www.w3.org/2000/09/xmldsig#rsa-sha1", Key.SignatureAlgorithm);
            // The key size is fixed once the object exists.
            Assert.Throws<ArgumentException>(() => Key.KeySize = 2048);
        }

        [Fact]
        public void MistakesAreRefused()
        {
            // A key size of 1020 is refused at construction.
            Assert.Throws<ArgumentException>(() => new SoftwareRsa(1020));
            Assert.Throws<ArgumentException>(() => Key.PadPkcs1Block(Message, true));
            Assert.Throws<ArgumentException>(() => Key.UnpadPkcs1Block(new byte[128], true));
            // 118 bytes is too long: PKCS#1 v1.5 padding needs at least 11 bytes of a 128-byte
            // block, which leaves at most 117 for data.
            Assert.Throws<ArgumentException>(() => Key.PadPkcs1Block(new byte[128 - 10], false));
            // Input one byte shorter than the 128-byte modulus is refused.
            Assert.Throws<ArgumentException>(() => Key.PublicTransform(new byte[127]));
            SoftwareRsa publicOnly = new SoftwareRsa(1024);
            publicOnly.ImportParameters(Key.ExportParameters(false));
            // A key imported without private parameters must refuse the private transform.
            Assert.Throws<ArgumentException>(() => publicOnly.PrivateTransform(new byte[128]));
        }
    }
}
