/*
 * Shared callback signatures: one without arguments, one carrying a message and its sender.
 */
using System;

namespace BelsaNex
{
    public delegate void dlgSimple();
    public delegate void dlgMessage(String message, object sender);
}
