/*
 * Contract for binding a wrapped render texture to a material or global shader parameter, or
 * rendering into it.
 */
using UnityEngine;

public interface IRenderTextureWrapperInterface
{
    void ApplyToMaterial( Material mat, string paramName );
    void ApplyToGlobal( string paramName );
    void SetAsDestination();
}
