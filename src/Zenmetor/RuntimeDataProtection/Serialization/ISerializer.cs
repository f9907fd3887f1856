/*
 * Contract for writing an object to a stream and reading back one of a given Type.
 */
using System;
using System.IO;

namespace Zenmetor.RuntimeDataProtection.Serialization
{
    public interface ISerializer
    {
        void Serialize( Stream stream, object obj );
        object Deserialize( Stream stream, Type type );
    }
}
