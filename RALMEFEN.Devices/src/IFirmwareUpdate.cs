/*
 * Sets boot mode and updates firmware from a file, optionally erasing all, while raising progress
 * events.
 */
using RALMEFEN.Devices.Factory;
using System;

namespace RALMEFEN.Devices
{
    public interface IFirmwareUpdate
    {
        event EventHandler<ProgressEventArgs> FirmwareUpdating;
        void SetBootMode();
        FirmwareUpdateResult UpdateFirmware(string firmwareFile, bool eraseAll = false);
    }
}
