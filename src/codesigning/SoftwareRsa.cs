/*
 * Implements RSA in managed code on BigNumber arithmetic, holding a key as eight BigNumber fields
 * that GenerateKey, ImportParameters or FromXmlString fill and that ExportParameters and
 * ToXmlString read back. PublicTransform and PrivateTransform do the raw modular exponentiation on
 * blocks of exactly keyBytes bytes, and the other operations route through them. PadPkcs1Block and
 * UnpadPkcs1Block add and strip type-2 padding for encryption. SignHash and VerifyHash use type-1
 * padding plus a digest prefix, and EncryptValue and DecryptValue expose the transforms unpadded.
 * The constructor fixes keyBytes, which sets every block length, and a key must be loaded before
 * any transform runs.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml;

namespace Security.Rsa
{
	public class SoftwareRsa : RSA
	{
        /// <summary>
        /// keySize is in bits and must be a multiple of 8. For example 1024 gives keyBytes 128,
        /// while 1020 gives 127, and 127 * 8 = 1016 differs from 1020, so it throws. No key
        /// material is created here; call GenerateKey or an import method next.
        /// </summary>
        public SoftwareRsa(int keySize)
        {
            keyBytes = keySize / 8;
            if (keyBytes * 8 != keySize)
            {
                throw new ArgumentException(StringDecoder.Decode(""));
            }
        }

        /// <summary>
        /// Second byte of a padded block. Signature blocks (type 1) are filled with 0xff, and
        /// encryption blocks (type 2) are filled with random nonzero bytes.
        /// </summary>
        private const int BlockTypeSign = 1;
        private const int BlockTypeEncrypt = 2;


        /// <summary>
        /// Clears all eight key fields first, so any element missing from the XML leaves its field
        /// null and never keeps a value from an earlier key. Matching elements are read as Base64,
        /// end tags are consumed, and reaching the end of input (None) returns. Any other node type
        /// that MoveToContent stops on throws.
        /// </summary>
        public override void FromXmlString(string xmlString)
        {
            StringReader sr = new StringReader(xmlString);
            XmlTextReader xtr = new XmlTextReader(sr);
            // With DTD processing prohibited, a document type declaration makes the reader throw
            // instead of being processed.
            xtr.DtdProcessing = DtdProcessing.Prohibit;
            modulus = publicExponent = primeP = primeQ = exponentP = exponentQ = coefficient = privateExponent = null;
            while (true)
            {
                XmlNodeType nt = xtr.MoveToContent();
                switch (nt)
                {
                    case XmlNodeType.Element:
                        string s = xtr.Name;
                        // ReadElement returns true only when the name matched, so the empty
                        // statements end the chain at the first match. Any other element,
                        // including the enclosing one, falls to the else branch, which reads and
                        // discards its text.
                        if (ReadElement(xtr, s, StringDecoder.Decode("Lnetmtr"), ref modulus)) ;
                        else if (ReadElement(xtr, s, StringDecoder.Decode("Dyqnodou"), ref publicExponent)) ;
                        else if (ReadElement(xtr, s, StringDecoder.Decode("Q"), ref primeP)) ;
                        else if (ReadElement(xtr, s, StringDecoder.Decode("P"), ref primeQ)) ;
                        else if (ReadElement(xtr, s, StringDecoder.Decode("EQ"), ref exponentP)) ;
                        else if (ReadElement(xtr, s, StringDecoder.Decode("EP"), ref exponentQ)) ;
                        else if (ReadElement(xtr, s, StringDecoder.Decode("HowdsrdP"), ref coefficient)) ;
                        else if (ReadElement(xtr, s, StringDecoder.Decode("E"), ref privateExponent)) ;
                        else
                        {
                            xtr.ReadString();
                        }
                        break;
                    case XmlNodeType.EndElement:
                        xtr.ReadEndElement();
                        break;
                    case XmlNodeType.None:
                        return;
                    default:
                        throw new ArgumentException(StringDecoder.Decode(""));
                }
            }
        }
        /// <summary>
        /// Uses the same encoded element names that FromXmlString matches, so its output can be
        /// read back by it. With includePrivateParameters, every private field is converted, so all
        /// of them must be set.
        /// </summary>
        public override string ToXmlString(bool includePrivateParameters)
        {
            string s =
                StringDecoder.Decode("=SR@JdxW`mtd?=Lnetmtr?") + ToBase64(modulus) + StringDecoder.Decode("=.Lnetmtr?=Dyqnodou?")
                + ToBase64(publicExponent) + StringDecoder.Decode("=.Dyqnodou?");
            if (includePrivateParameters)
            {
                s +=
                    StringDecoder.Decode("=Q?") + ToBase64(primeP) + StringDecoder.Decode("=.Q?=P?")
                    + ToBase64(primeQ) + StringDecoder.Decode("=.P?=EQ?")
                    + ToBase64(exponentP) + StringDecoder.Decode("=.EQ?=EP?")
                    + ToBase64(exponentQ) + StringDecoder.Decode("=.EP?=HowdsrdP?")
                    + ToBase64(coefficient) + StringDecoder.Decode("=.HowdsrdP?=E?")
                    + ToBase64(privateExponent) + StringDecoder.Decode("=.E?");
            }
            s += StringDecoder.Decode("=.SR@JdxW`mtd?");
            return s;
        }
        /// <summary>
        /// Modulus and Exponent are always converted, but each private component only when its
        /// array is non-null. Importing a public-only key therefore leaves privateExponent null,
        /// and PrivateTransform then throws. keyBytes is not changed here, so the imported modulus
        /// must match the size given to the constructor for the transforms' length checks.
        /// </summary>
        public override void ImportParameters(RSAParameters parameters)
        {
            modulus = new BigNumber(parameters.Modulus);
            publicExponent = new BigNumber(parameters.Exponent);
            primeP = object.ReferenceEquals(parameters.P, null) ? null : new BigNumber(parameters.P);
            primeQ = object.ReferenceEquals(parameters.Q, null) ? null : new BigNumber(parameters.Q);
            exponentP = object.ReferenceEquals(parameters.DP, null) ? null : new BigNumber(parameters.DP);
            exponentQ = object.ReferenceEquals(parameters.DQ, null) ? null : new BigNumber(parameters.DQ);
            coefficient = object.ReferenceEquals(parameters.InverseQ, null) ? null : new BigNumber(parameters.InverseQ);
            privateExponent = object.ReferenceEquals(parameters.D, null) ? null : new BigNumber(parameters.D);
        }
        /// <summary>
        /// The arrays come straight from BigNumber.GetBytes with no PadLeft, unlike the transform
        /// outputs.
        /// </summary>
        public override RSAParameters ExportParameters(bool includePrivateParameters)
        {
            RSAParameters ppar = new RSAParameters();
            ppar.Modulus = modulus.GetBytes();
            ppar.Exponent = publicExponent.GetBytes();
            if (includePrivateParameters)
            {
                ppar.P = primeP.GetBytes();
                ppar.Q = primeQ.GetBytes();
                ppar.DP = exponentP.GetBytes();
                ppar.DQ = exponentQ.GetBytes();
                ppar.InverseQ = coefficient.GetBytes();
                ppar.D = privateExponent.GetBytes();
            }
            return ppar;
        } 

        /// <summary>
        /// Repeats whole key generation until a random block survives a public-then-private round
        /// trip. Worked example with small primes p = 11, q = 7: phi = 10 * 6 = 60. For e = 3,
        /// gcd(60, 3) = 3, so it draws again. For e = 7, gcd is 1 and d = 43 (7 * 43 = 301 = 5 * 60
        /// + 1). That gives exponentP 3, exponentQ 1, and coefficient 8 (7 * 8 = 56 = 55 + 1 ≡ 1
        /// mod 11).
        /// </summary>
        public void GenerateKey(int exponent)
        {
            BigNumber publicExp;
            Random rand = new CryptoRandom();
            int npart = keyBytes * 8 / 2;
            BigNumber p = null;
            BigNumber q = null;
            BigNumber phi = null;
            BigNumber phi1 = null;
            BigNumber phi2 = null;
            BigNumber gcd;
            byte[] seed;
            byte[] stbytes;
            do
            {
                publicExp = (BigNumber)exponent;
                rand = new CryptoRandom();
                npart = keyBytes * 8 / 2;
                p = null;
                q = null;
                while (true)
                {
                    // npart is half the key bits, e.g. 512 for a 1024-bit key, so the product of
                    // the two primes is about keySize bits. Each prime gets 20 primality rounds.
                    p = BigNumber.ProbablePrime(npart, 20, rand);
                    q = BigNumber.ProbablePrime(npart, 20, rand);
                    // Equal primes would make the modulus a square; continue draws a fresh pair.
                    if (p == q) continue;
                    // Swapping keeps p as the larger prime, and the coefficient below is taken
                    // modulo p.
                    if (p < q)
                    {
                        BigNumber t = p;
                        p = q;
                        q = t;
                    }
                    phi1 = p - (BigNumber)1;
                    phi2 = q - (BigNumber)1;
                    phi = phi1 * phi2;
                    gcd = phi.Gcd(publicExp);
                    // e must be coprime to (p-1)(q-1), or ModInverse below would have no inverse
                    // to find.
                    if (gcd == (BigNumber)1) break;
                }
                modulus = p * q;
                publicExponent = publicExp;
                primeP = p;
                primeQ = q;
                privateExponent = publicExp.ModInverse(phi);
                // ModPow with exponent 1 just reduces d modulo p-1 and q-1.
                exponentP = privateExponent.ModPow((BigNumber)1, phi1);
                exponentQ = privateExponent.ModPow((BigNumber)1, phi2);
                coefficient = q.ModInverse(p);
                // The test block has keyBytes-1 random bytes, and PadLeft adds one leading zero.
                // Its value is therefore below 256^(keyBytes-1), which keeps it under a modulus
                // that fills keyBytes bytes, so PublicTransform accepts it.
                seed = new byte[keyBytes - 1];
                RNGCryptoServiceProvider g = new RNGCryptoServiceProvider();
                g.GetBytes(seed);
                seed = PadLeft(seed, keyBytes);
                // If decrypting the ciphertext does not reproduce seed exactly, the do loop
                // discards this key and starts over.
                byte[] ctbytes = PublicTransform(seed);
                stbytes = PrivateTransform(ctbytes);
            } while (!CompareBytes(seed, 0, stbytes, 0, keyBytes));
        }

        /// <summary>
        /// The input must be exactly keyBytes long and, read as a BigNumber, below the modulus. It
        /// computes data^e mod n. GetBytes can return fewer bytes when the result has leading
        /// zeros, and PadLeft restores them so the output is always keyBytes long.
        /// </summary>
        public byte[] PublicTransform(byte[] data)
        {
            int l = data.Length;
            int m = keyBytes;
            if (l != m) throw new ArgumentException(StringDecoder.Decode(""));
            if (object.ReferenceEquals(modulus, null))
                throw new ArgumentException(StringDecoder.Decode(""));
            BigNumber en = new BigNumber(data);
            if (en >= modulus) throw new ArgumentException(StringDecoder.Decode(""));
            en = en.ModPow(publicExponent, modulus);
            byte[] retvals = en.GetBytes();
            return PadLeft(retvals, keyBytes);
        }
        /// <summary>
        /// Uses the private exponent d directly. The exponentP, exponentQ and coefficient fields
        /// are not used here.
        /// </summary>
        public byte[] PrivateTransform(byte[] data)
        {
            int l = data.Length;
            int m = keyBytes;
            if (l != m) throw new ArgumentException(StringDecoder.Decode(""));
            if (object.ReferenceEquals(privateExponent, null))
            {
                throw new ArgumentException(StringDecoder.Decode(""));
            }
            BigNumber en = new BigNumber(data);
            if (en >= modulus) throw new ArgumentException(StringDecoder.Decode(""));
            en = en.ModPow(privateExponent, modulus);
            byte[] retvals = en.GetBytes();
            return PadLeft(retvals, keyBytes);
        }
        /// <summary>
        /// Checks only that n = p * q and that gcd(e, (p-1)(q-1)) = 1. d and the CRT values are not
        /// examined, and primeP and primeQ must be set.
        /// </summary>
        public bool HasValidKeyPair()
        {
            BigNumber ntest = primeP * primeQ;
            if (ntest != modulus)
            {
                return false;
            }
            BigNumber phi1 = primeP - (BigNumber)1;
            BigNumber phi2 = primeQ - (BigNumber)1;
            BigNumber phi = phi1 * phi2;
            BigNumber etest = publicExponent.Gcd(phi);
            if (etest != (BigNumber)1)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Builds the block 00 02 PS 00 data, keyBytes long, and encrypts it with the public key.
        /// PS must be at least 8 bytes, so data may be at most keyBytes - 11 bytes. For keyBytes
        /// 128 that allows 117 bytes, while 118 gives padcount 7 and throws. OAEP is rejected.
        /// </summary>
        public byte[] PadPkcs1Block(byte[] data, bool useOaep)
        {
            if (useOaep)
                throw new ArgumentException(StringDecoder.Decode(""));
            int datalen = data.Length;
            int padcount = keyBytes - 3 - datalen;
            if (padcount < 8)
            {
                throw new ArgumentException(StringDecoder.Decode(""));
            }
            byte[] stbytes = new byte[keyBytes];

            stbytes[0] = 0;
            stbytes[1] = BlockTypeEncrypt;
            byte[] padbytes = new byte[padcount];
            RNGCryptoServiceProvider g = new RNGCryptoServiceProvider();
            g.GetBytes(padbytes);
            // Pad bytes must be nonzero, because unpadding finds the data at the first zero after
            // the header. A zero at index i is replaced by (byte)i, and if that is also zero (i =
            // 0, 256, ...) it becomes 1.
            for (int i = 0; i < padcount; i++)
            {
                if (padbytes[i] == 0)
                    padbytes[i] = (byte)i;
                if (padbytes[i] == 0)
                    padbytes[i] = 1;
            }

            Array.Copy(padbytes, 0, stbytes, 2, padcount);
            stbytes[padcount + 2] = 0;
            Array.Copy(data, 0, stbytes, padcount + 3, datalen);
            return PublicTransform(stbytes);
        }
        /// <summary>
        /// Decrypts with the private key, requires the 00 02 header, then scans from offset 2 to
        /// the first zero separator and returns everything after it. It throws if no zero appears
        /// before the last byte.
        /// </summary>
        public byte[] UnpadPkcs1Block(byte[] data, bool useOaep)
        {
            if (useOaep)
                throw new ArgumentException(StringDecoder.Decode(""));
            byte[] stbytes = PrivateTransform(data);
            if ((stbytes[0] != 0) || (stbytes[1] != BlockTypeEncrypt))
                throw new ArgumentException(StringDecoder.Decode(""));
            int bytelen = stbytes.Length;
            int pos = 2;
            while (pos < bytelen - 1 && stbytes[pos] != 0) pos++;
            if (pos >= bytelen - 1)
                throw new ArgumentException(StringDecoder.Decode(""));
            pos++;
            int datalen = bytelen - pos;
            byte[] retbytes = new byte[datalen];
            Array.Copy(stbytes, pos, retbytes, 0, datalen);
            return retbytes;
        }
        
        /// <summary>
        /// name is compared case-insensitively with the OID that CryptoConfig maps each encoded
        /// name to, so callers pass an OID string. Any other value throws.
        /// </summary>
        public HashKind GetHashKindByName(string name)
        {
            HashKind retval;
            if (string.Compare(name, CryptoConfig.MapNameToOID(StringDecoder.Decode("LE4")), true) == 0)
                retval = HashKind.Md5;
            else if (string.Compare(name, CryptoConfig.MapNameToOID(StringDecoder.Decode("RI@0")), true) == 0)
                retval = HashKind.Sha1;
            else
                throw new ArgumentException(StringDecoder.Decode(""));
            return retval;
        }
        public byte[] SignHash(byte[] hash, string hashName)
        {
            HashKind ha = GetHashKindByName(hashName);
            byte[] retval = SignHash(hash, ha);
            return retval;
        }
        /// <summary>
        /// padcount leaves room for 3 framing bytes plus the payload. The payload is the raw hash
        /// for None, 15 + 20 = 35 bytes for Sha1, and 18 + 16 = 34 bytes for the Md kinds. A
        /// 128-byte key with Sha1 gives 128 - 3 - 35 = 90. A HashKind outside the switch leaves
        /// padcount 0 and throws.
        /// </summary>
        public byte[] SignHash(byte[] hash, HashKind ha)
        {
            int datalen = hash.Length;
            int padcount = 0;
            switch (ha)
            {
                case HashKind.None:
                    padcount = keyBytes - 3 - datalen;
                    break;
                case HashKind.Sha1:
                    if (datalen != 20)
                        throw new ArgumentException(StringDecoder.Decode(""));
                    padcount = keyBytes - 3 - 35;
                    break;
                case HashKind.Md2:
                case HashKind.Md4:
                case HashKind.Md5:
                    if (datalen != 16)
                        throw new ArgumentException(StringDecoder.Decode(""));
                    padcount = keyBytes - 3 - 34;
                    break;
            }
            if (padcount < 8)
            {
                throw new ArgumentException(StringDecoder.Decode(""));
            }
            byte[] temp = new byte[keyBytes];
            temp[0] = 0;
            temp[1] = BlockTypeSign;
            // Type-1 padding is all 0xff, which VerifyHash checks byte by byte.
            for (int i = 0; i < padcount; i++)
            {
                temp[i + 2] = 0xff;
            }
            temp[padcount + 2] = 0;
            switch (ha)
            {
                case HashKind.None:
                    Array.Copy(hash, 0, temp, padcount + 3, datalen);
                    break;
                case HashKind.Md2:
                case HashKind.Md4:
                case HashKind.Md5:
                    Array.Copy(MdDigestInfoPrefix, 0, temp, padcount + 3, 18);
                    // Byte 13 of the copied prefix is overwritten with the HashKind number (2, 4
                    // or 5), so one table serves all three Md kinds.
                    temp[padcount + 3 + 13] = (byte)ha;
                    Array.Copy(hash, 0, temp, padcount + 3 + 18, datalen);
                    break;
                case HashKind.Sha1:
                    Array.Copy(Sha1DigestInfoPrefix, 0, temp, padcount + 3, 15);
                    Array.Copy(hash, 0, temp, padcount + 3 + 15, datalen);
                    break;
            }
            // Signing is the private transform of the formatted block.
            byte[] retval = PrivateTransform(temp);
            return retval;
        }
        public bool VerifyHash(byte[] hash, string hashName, byte[] signature)
        {
            HashKind ha = GetHashKindByName(hashName);
            return VerifyHash(hash, signature, ha);
        }
        /// <summary>
        /// Wrong length, bad header or non-0xff padding returns false rather than throwing.
        /// PublicTransform still throws if the signature's value is not below the modulus. The
        /// payload length selects the layout: 34 bytes is the Md form, 35 bytes is the Sha1 form
        /// only with Sha1, and a raw hash is accepted only for None.
        /// </summary>
        public bool VerifyHash(byte[] hash, byte[] signature, HashKind ha)
        {
            int bytelen = signature.Length;
            if (bytelen != keyBytes) return false;

            byte[] stbytes = PublicTransform(signature);
            if ((stbytes[0] != 0) || (stbytes[1] != BlockTypeSign))
                return false;
            int blocklen = stbytes.Length;
            int pos = 2;
            while (pos < blocklen - 1 && stbytes[pos] != 0)
            {
                if (stbytes[pos] != 0xff)
                    return false;
                pos++;
            }
            if (pos >= blocklen - 1)
                return false;
            pos++;
            int datalen = blocklen - pos;
            if (datalen == 34)
            {
                // The kind byte must match ha; it is then zeroed so the whole 18-byte prefix can
                // be compared against the shared table.
                if (stbytes[pos + 13] != (byte)ha)
                    return false;
                stbytes[pos + 13] = 0;
                if (!CompareBytes(stbytes, pos, MdDigestInfoPrefix, 0, 18))
                    return false;
                // Exactly 16 bytes of hash are compared, so hash must be at least that long.
                return CompareBytes(stbytes, pos + 18, hash, 0, 16);
            }
            if (datalen == 35 && ha == HashKind.Sha1)
            {
                if (!CompareBytes(stbytes, pos, Sha1DigestInfoPrefix, 0, 15))
                    return false;
                return CompareBytes(stbytes, pos + 15, hash, 0, 20);
            }
            if (datalen == hash.Length && ha == HashKind.None)
                return CompareBytes(stbytes, pos, hash, 0, datalen);
            return false;
        }
        /// <summary>
        /// The HashKind comes from the algorithm's runtime type, and the digest from ComputeHash on
        /// the whole array.
        /// </summary>
        public byte[] SignData(byte[] data, HashAlgorithm hashAlgorithm)
        {
            HashKind ha = GetHashKind(hashAlgorithm);
            byte[] hashbytes = hashAlgorithm.ComputeHash(data);
            byte[] retval = SignHash(hashbytes, ha);
            return retval;
        }
        public bool VerifyData(byte[] data, HashAlgorithm hashAlgorithm, byte[] signature)
        {
            HashKind ha = GetHashKind(hashAlgorithm);
            byte[] hashbytes = hashAlgorithm.ComputeHash(data);
            return VerifyHash(hashbytes, signature, ha);
        }

        /// <summary>
        /// 18-byte prefix written before a 16-byte digest in Md signature blocks. Byte 13 is
        /// replaced by the HashKind value when signing and zeroed before comparing when verifying.
        /// </summary>
        private static byte[] MdDigestInfoPrefix = { 0x30, 0x20, 0x30, 0x0c, 0x06, 0x08, 0x2a, 0x86, 0x48, 0x86, 0xf7, 0x0d, 0x02, 0x00, 0x05, 0x00, 0x04, 0x10 };

        /// <summary>
        /// 15-byte prefix written before a 20-byte Sha1 digest.
        /// </summary>
        private static byte[] Sha1DigestInfoPrefix = { 0x30, 0x21, 0x30, 0x09, 0x06, 0x05, 0x2b, 0x0e, 0x03, 0x02, 0x1a, 0x05, 0x00, 0x04, 0x14 };


        
        /// <summary>
        /// The numbers matter: each Md kind is written as a byte into the signature block, and
        /// VerifyHash compares that byte.
        /// </summary>
        public enum HashKind
        {
            None = 0,
            Sha1 = 1,
            Md2 = 2,
            Md4 = 4,
            Md5 = 5,
        }
		
		
		/// <summary>
		/// No padding is added; rgb must already be keyBytes long and below the modulus.
		/// </summary>
		public override byte[] EncryptValue(byte[] rgb)
		{
			return PublicTransform(rgb);
		}
		public override byte[] DecryptValue(byte[] rgb)
		{
			return PrivateTransform(rgb);
		}


        public override string KeyExchangeAlgorithm { get { return StringDecoder.Decode("SR@,QJBR0,JdxDy"); } }
        public override string SignatureAlgorithm { get { return StringDecoder.Decode("iuuq;..vvv/v2/nsf.3111.18.ylmerhf\"sr`,ri`0"); } }
        /// <summary>
        /// The setter always throws, so the size can only be chosen in the constructor.
        /// </summary>
        public override int KeySize { get { return keyBytes * 8; } set { throw new ArgumentException(StringDecoder.Decode("")); } }
		
		/// <summary>
		/// Only nulls the key fields. Afterwards PublicTransform and PrivateTransform throw on
		/// their null checks.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
            modulus = publicExponent = primeP = primeQ = exponentP = exponentQ = coefficient = privateExponent = null;
		}
        /// <summary>
        /// Compares count bytes and returns at the first mismatch. Both ranges must fit their
        /// arrays, or indexing throws.
        /// </summary>
        private bool CompareBytes(byte[] first, int firstOffset, byte[] second, int secondOffset, int count)
        {
            for (int i = 0; i < count; i++)
                if (first[i + firstOffset] != second[i + secondOffset])
                    return false;
            return true;
        }
        /// <summary>
        /// Returns the input array itself when it is already at least length long, so longer input
        /// is not truncated. Otherwise it copies the input to the right end of a new zero array;
        /// e.g. 3 bytes padded to length 5 gives 00 00 b0 b1 b2.
        /// </summary>
        private byte[] PadLeft(byte[] data, int length)
        {
            int ttlen = data.Length;
            if (ttlen >= length)
                return data;
            byte[] retvals = new byte[length];
            int pcount = length - ttlen;
            for (int i = 0; i < pcount; i++)
            {
                retvals[i] = 0;
            }
            Array.Copy(data, 0, retvals, pcount, ttlen);
            return retvals;
        }
        
        /// <summary>
        /// Block length in bytes, fixed in the constructor. Every transform input and output has
        /// this length.
        /// </summary>
        private int keyBytes;
        
        /// <summary>
        /// All eight fields stay null until a key is generated or imported. The private ones stay
        /// null after a public-only import.
        /// </summary>
        private BigNumber modulus;
        private BigNumber publicExponent;
        private BigNumber primeP;
        private BigNumber primeQ;
        private BigNumber exponentP;
        private BigNumber exponentQ;
        private BigNumber coefficient;
        private BigNumber privateExponent;
        
        private string ToBase64(BigNumber value)
        {
            byte[] bytes = value.GetBytes();
            return Convert.ToBase64String(bytes);
        }
        /// <summary>
        /// The name match ignores case. On a match the element's text is Base64-decoded into value,
        /// and invalid Base64 throws FormatException.
        /// </summary>
        private bool ReadElement(XmlReader reader, string name, string expected, ref BigNumber value)
        {
            if (string.Compare(name, expected, true) != 0)
            {
                return false;
            }
            string s = reader.ReadString();
            byte[] bytes = Convert.FromBase64String(s);
            BigNumber number = new BigNumber(bytes);
            value = number;
            return true;

        }
        /// <summary>
        /// Matches the exact runtime type, so any other implementation or subclass of MD5 or SHA1
        /// throws.
        /// </summary>
        private HashKind GetHashKind(HashAlgorithm hashAlgorithm)
        {
            Type t = hashAlgorithm.GetType();
            if (object.ReferenceEquals(t, typeof(MD5CryptoServiceProvider)))
                return HashKind.Md5;
            if (object.ReferenceEquals(t, typeof(SHA1CryptoServiceProvider)))
                return HashKind.Sha1;
            throw new ArgumentException(StringDecoder.Decode(""));
        }

        /// <summary>
        /// A Random subclass whose output comes from RNGCryptoServiceProvider, so ProbablePrime
        /// draws its candidates from a cryptographic source.
        /// </summary>
        private class CryptoRandom : Random
        {
            private readonly RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();

            protected override double Sample()
            {
                byte[] buffer = new byte[8];
                rng.GetBytes(buffer);
                // Keeps the top 53 bits of a random 64-bit value and divides by 2^53. This gives a
                // double in [0, 1) that represents each value exactly.
                return (BitConverter.ToUInt64(buffer, 0) >> 11) / (double)(1UL << 53);
            }
            public override int Next()
            {
                // Sample is below 1, so the result lies in [0, int.MaxValue).
                return (int)(Sample() * int.MaxValue);
            }
            public override int Next(int minValue, int maxValue)
            {
                // Long arithmetic keeps wide ranges from overflowing, e.g. Next(int.MinValue,
                // int.MaxValue), and the result lies in [minValue, maxValue).
                return (int)(minValue + (long)(Sample() * ((long)maxValue - minValue)));
            }
            public override void NextBytes(byte[] buffer)
            {
                // Fills the whole buffer directly from the cryptographic generator, bypassing
                // Sample.
                rng.GetBytes(buffer);
            }
        }
    }
}
