using System;
using XenAdmin;

// Prints a few of XenAdmin.Messages' strings, as XenCenter's dialogs read them.
class Program
{
    static void Main()
    {
        Console.WriteLine(Messages.DR_WIZARD_PRECHECKPAGE_HEADER);
        Console.WriteLine(Messages.ERROR_DIALOG_DESTROY_SR_TITLE);
        Console.WriteLine(Messages.ERROR_DIALOG_DESTROY_SR_TEXT);
    }
}
