/*
 * A named option that can be marked as chosen or not.
 */
using System;

namespace SmartStartInterfaces
{
    public interface IChoice
    {
        String Name { get; set; }
        bool Chosen { get; set; }
    }

}
