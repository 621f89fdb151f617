/*
 * Wraps System.Numerics.BigInteger in an immutable number for RSA arithmetic: bytes are read and
 * written as unsigned big-endian, and the operators, Gcd, ModInverse and ModPow each return a new
 * instance. ProbablePrime draws random candidates, forces their top two bits and their low bit,
 * and keeps the first one that passes IsProbablePrime. IsProbablePrime runs Miller-Rabin rounds
 * and draws its bases through the same RandomBits helper.
 */
using System;
using System.Numerics;

namespace Security.Rsa
{
    public class BigNumber
    {
        private readonly BigInteger value;

        private BigNumber(BigInteger value)
        {
            this.value = value;
        }
        public BigNumber(byte[] data)
        {
            // Reads data as unsigned big-endian, so a first byte of 0x80 or more never makes the
            // value negative.
            value = new BigInteger(data, true, true);
        }

        /// <summary>
        /// Unlike the byte constructor, this cast can produce a negative value.
        /// </summary>
        public static explicit operator BigNumber(int value)
        {
            return new BigNumber(new BigInteger(value));
        }

        /// <summary>
        /// object.Equals returns true for two nulls and false when only one side is null, and
        /// otherwise calls Equals, so == never throws on null.
        /// </summary>
        public static bool operator ==(BigNumber a, BigNumber b) { return object.Equals(a, b); }
        public static bool operator !=(BigNumber a, BigNumber b) { return !object.Equals(a, b); }
        /// <summary>
        /// The ordering and arithmetic operators read a.value and b.value directly, so a null
        /// operand throws NullReferenceException.
        /// </summary>
        public static bool operator <(BigNumber a, BigNumber b) { return a.value < b.value; }
        public static bool operator >(BigNumber a, BigNumber b) { return a.value > b.value; }
        public static bool operator <=(BigNumber a, BigNumber b) { return a.value <= b.value; }
        public static bool operator >=(BigNumber a, BigNumber b) { return a.value >= b.value; }
        /// <summary>
        /// The difference is not clamped and can be negative, which GetBytes cannot write as
        /// unsigned bytes.
        /// </summary>
        public static BigNumber operator -(BigNumber a, BigNumber b) { return new BigNumber(a.value - b.value); }
        public static BigNumber operator *(BigNumber a, BigNumber b) { return new BigNumber(a.value * b.value); }

        public override bool Equals(object obj)
        {
            BigNumber other = obj as BigNumber;
            return !object.ReferenceEquals(other, null) && value == other.value;
        }
        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        // The value as unsigned big-endian bytes, no leading zero byte.
        public byte[] GetBytes()
        {
            return value.ToByteArray(true, true);
        }

        // The greatest common divisor of this value and other.
        public BigNumber Gcd(BigNumber other)
        {
            return new BigNumber(BigInteger.GreatestCommonDivisor(value, other.value));
        }

        // The inverse of this value modulo m (extended Euclid).
        public BigNumber ModInverse(BigNumber m)
        {
            // r holds the Euclid remainders and t holds the matching coefficient of this value;
            // the result is an inverse only when the gcd with m is 1.
            BigInteger r0 = m.value, r1 = BigInteger.Remainder(value, m.value);
            BigInteger t0 = BigInteger.Zero, t1 = BigInteger.One;
            // Example: the inverse of 3 mod 7 takes r (7,3)→(3,1)→(1,0) and t (0,1)→(1,-2)→(-2,7),
            // which leaves t0 = -2.
            while (!r1.IsZero)
            {
                BigInteger q = BigInteger.Divide(r0, r1);
                BigInteger r2 = r0 - q * r1;
                r0 = r1;
                r1 = r2;
                BigInteger t2 = t0 - q * t1;
                t0 = t1;
                t1 = t2;
            }
            // t0 lies between -m and m, so a single addition of m is enough: -2 + 7 = 5, and 3·5 =
            // 15 ≡ 1 mod 7.
            if (t0.Sign < 0) t0 += m.value;
            return new BigNumber(t0);
        }

        // This value to the power e, modulo m.
        public BigNumber ModPow(BigNumber e, BigNumber m)
        {
            return new BigNumber(BigInteger.ModPow(value, e.value, m.value));
        }

        // A random probable prime of exactly bits bits, kept after confidence Miller-Rabin rounds.
        public static BigNumber ProbablePrime(int bits, int confidence, Random rand)
        {
            while (true)
            {
                BigInteger n = RandomBits(bits, rand);
                // the top two bits are set, so that the product of two such primes has 2 * bits bits
                n |= BigInteger.One << (bits - 1);
                n |= BigInteger.One << (bits - 2);
                // Setting bit 0 makes every candidate odd.
                n |= BigInteger.One;
                if (IsProbablePrime(n, confidence, rand))
                    return new BigNumber(n);
            }
        }

        private static BigInteger RandomBits(int bits, Random rand)
        {
            // The byte count is rounded up, so the mask below clears the surplus high bits, e.g.
            // 1020 bits read 128 bytes and keep the low 1020 bits.
            byte[] bytes = new byte[(bits + 7) / 8];
            rand.NextBytes(bytes);
            BigInteger n = new BigInteger(bytes, true, true);
            return n & ((BigInteger.One << bits) - 1);
        }

        private static bool IsProbablePrime(BigInteger n, int confidence, Random rand)
        {
            // Writes n-1 as 2^s·d with d odd, e.g. n = 13 gives d = 3 and s = 2.
            BigInteger d = n - 1;
            int s = 0;
            while (d.IsEven)
            {
                d >>= 1;
                s++;
            }
            // Bases are drawn with n's bit width and redrawn until 2 ≤ a ≤ n-2; because
            // ProbablePrime sets n's top two bits, roughly three out of four draws are accepted.
            int bits = (int)n.GetBitLength();
            for (int round = 0; round < confidence; round++)
            {
                BigInteger a;
                do
                {
                    a = RandomBits(bits, rand);
                } while (a < 2 || a > n - 2);
                BigInteger x = BigInteger.ModPow(a, d, n);
                // If a^d is 1 or n-1, this base finds no evidence of compositeness and the next
                // round starts.
                if (x.IsOne || x == n - 1) continue;
                bool composite = true;
                // Squares up to s-1 more times looking for n-1; if it never appears, a is a
                // witness and n is composite.
                for (int i = 1; i < s && composite; i++)
                {
                    x = BigInteger.ModPow(x, 2, n);
                    if (x == n - 1) composite = false;
                }
                if (composite) return false;
            }
            // Every round passed, so n is reported as probably prime.
            return true;
        }
    }
}
