/*
 * Two serializable concrete SDictionary subclasses that map content types and catalog container
 * types to colors.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace PeldaNor
{
    [Serializable]
    public class ContentColorDict : SDictionary<ContentType, Color>
    {
        
    }

    [Serializable]
    public class ContainerColorDict : SDictionary<CatalogContainerType, Color>
    {
        
    }
}
