/*
 * Generates a 2048-bit key with exponent 65537, round-trips the first command-line argument
 * through PKCS#1 encryption and decryption, and prints whether its SHA-1 signature verifies for it
 * and for a changed copy.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Security.Rsa;

SoftwareRsa rsa = new SoftwareRsa(2048);
rsa.GenerateKey(65537);
// Indexing args throws when the program is run without an argument.
byte[] text = Encoding.UTF8.GetBytes(args[0]);
Console.WriteLine("Valid key pair: " + rsa.HasValidKeyPair());
byte[] cipher = rsa.PadPkcs1Block(text, false);
Console.WriteLine("Decrypted: " + Encoding.UTF8.GetString(rsa.UnpadPkcs1Block(cipher, false)));
byte[] signature = rsa.SignData(text, new SHA1CryptoServiceProvider());
Console.WriteLine("Signature verifies: " + rsa.VerifyData(text, new SHA1CryptoServiceProvider(), signature));
Console.WriteLine("Signature verifies for changed text: " + rsa.VerifyData(Encoding.UTF8.GetBytes(args[0] + "!"), new SHA1CryptoServiceProvider(), signature));
