/*
 * Declares an empty attribute class that is used only as a marker on types.
 */
using System;

namespace Mailroom.Core.Models.Attributes
{
    public  class notLocalEntity:Attribute
    {
    }
}
