// Replacement of outside code that can't be had: the product's common library.
using System;

namespace Enterprise.Common.Aop
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class NotEmptyAttribute : Attribute
    {
    }
}
