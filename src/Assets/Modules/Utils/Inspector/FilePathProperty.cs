/*
 * A Unity field attribute holding one file extension string, which its constructor stores
 * unchanged.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

public class FilePathProperty : PropertyAttribute
{
    public string extension;

    public FilePathProperty(string extension)
    {
        this.extension = extension;
    }
}
