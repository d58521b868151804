/*
 * A list of Box items tied to the Design passed at construction, with DesignType set separately.
 * Dispose has an empty body, so disposing the list releases nothing. Pen holds no state.
 */
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;
using Cyritia.Main.Mobile.Driver.DataMobile;
using System.Collections.Generic;
using System;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Shipments.Designs.Lists;

namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.Shipments.Designs.Lists;

public class BoxList : List<Box>, IDisposable
{
    public Design Design;
    public Design.DesignType DesignType { get; set; }

    public BoxList(Design design)
    {
        this.Design = design;
    }
    public void Dispose()
    {
  
    }
}

public class Pen
{
    public Pen()
    {

    }
}
