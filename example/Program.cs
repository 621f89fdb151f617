using System;
using System.Text;
using Security.Rsa;

SoftwareRsa rsa = new SoftwareRsa(1024);
rsa.GenerateKey(65537);
Console.WriteLine("Valid key pair: " + rsa.HasValidKeyPair());
byte[] cipher = rsa.PadPkcs1Block(Encoding.UTF8.GetBytes(args[0]), false);
Console.WriteLine("Decrypted: " + Encoding.UTF8.GetString(rsa.UnpadPkcs1Block(cipher, false)));
