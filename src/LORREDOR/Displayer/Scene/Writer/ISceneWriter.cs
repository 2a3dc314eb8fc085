/*
 * Declares the two output formats, Xml and JSon, and a writer whose Write returns a bool and whose
 * documents come back keyed by format.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace LORREDOR.Displayer.Scene.Writer
{
    public enum DataFormat
    {
        Xml,
        JSon
    }

    public interface ISceneWriter
    {
        bool Write();

        IReadOnlyDictionary<DataFormat, String> GetAllDocuments();
    }
}
