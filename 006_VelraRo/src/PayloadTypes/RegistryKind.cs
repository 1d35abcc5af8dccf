/*
 * Lists two registry value kinds: String and DWord.
 */
using System;

namespace VelraRo.PayloadTypes
{
    public enum RegistryKind
    {
        String,
        DWord
    }
   
}
