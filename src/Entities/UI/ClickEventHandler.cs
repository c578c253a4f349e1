/*
 * Click delegate with the standard .NET sender and EventArgs signature.
 */
using System;

namespace Fenvivel.Entities.UI
{
    public delegate void ClickEventHandler(object sender, EventArgs e);
}
