using System.Security.Cryptography;
using System.CodeDom.Compiler;
