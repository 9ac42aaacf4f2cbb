/*
 * Stand-in for the native port list Dependencies\ComList.dll, which the project does not ship.
 * getComPorts lists the present COM ports with SetupAPI: friendly name, device description, the description
 * the bus reports for the device (what ComList.cs compares with "abpi-20"), instance id and port name.
 * The layouts are those of ReusableStructures.cs: Devices is one contiguous array of DeviceData_t.
 * freeComPorts releases what getComPorts allocated. Built for 32-bit Windows with i686-w64-mingw32-gcc.
 */
#define _WIN32_WINNT 0x0600
#include <windows.h>
#include <initguid.h>
#include <devguid.h>
#include <devpkey.h>
#include <setupapi.h>
#include <stdlib.h>
#include <string.h>

typedef struct
{
    char *FriendlyName;
    char *DeviceDescription;
    char *BusReportedDeviceDesc;
    char *InstanceID;
    char *COMPort;
    char IsABPI;
} DeviceData_t;

typedef struct
{
    DeviceData_t *Devices;
    int DeviceNum;
} COMPortData_t;

static char *copyString(const char *text)
{
    char *copy = (char *)malloc(strlen(text) + 1);
    if (copy != NULL)
    {
        strcpy(copy, text);
    }
    return copy;
}

static char *registryProperty(HDEVINFO set, SP_DEVINFO_DATA *info, DWORD property)
{
    char buffer[512] = "";
    SetupDiGetDeviceRegistryPropertyA(set, info, property, NULL, (BYTE *)buffer, sizeof(buffer) - 1, NULL);
    return copyString(buffer);
}

static char *busReportedDescription(HDEVINFO set, SP_DEVINFO_DATA *info)
{
    WCHAR wide[256] = L"";
    char buffer[512] = "";
    DEVPROPTYPE type;
    if (SetupDiGetDevicePropertyW(set, info, &DEVPKEY_Device_BusReportedDeviceDesc, &type, (BYTE *)wide, sizeof(wide) - sizeof(WCHAR), NULL, 0))
    {
        WideCharToMultiByte(CP_ACP, 0, wide, -1, buffer, sizeof(buffer), NULL, NULL);
    }
    return copyString(buffer);
}

static char *portName(HDEVINFO set, SP_DEVINFO_DATA *info)
{
    char buffer[64] = "";
    DWORD size = sizeof(buffer) - 1;
    HKEY key = SetupDiOpenDevRegKey(set, info, DICS_FLAG_GLOBAL, 0, DIREG_DEV, KEY_READ);
    if (key != INVALID_HANDLE_VALUE)
    {
        RegQueryValueExA(key, "PortName", NULL, NULL, (BYTE *)buffer, &size);
        RegCloseKey(key);
    }
    return copyString(buffer);
}

__declspec(dllexport) int __cdecl getComPorts(COMPortData_t *data)
{
    SP_DEVINFO_DATA info;
    DWORD index;
    int count = 0;
    HDEVINFO set;

    data->Devices = NULL;
    data->DeviceNum = 0;

    set = SetupDiGetClassDevsA(&GUID_DEVCLASS_PORTS, NULL, NULL, DIGCF_PRESENT);
    if (set == INVALID_HANDLE_VALUE)
    {
        return 1;
    }

    info.cbSize = sizeof(info);
    for (index = 0; SetupDiEnumDeviceInfo(set, index, &info); index++)
    {
        count++;
    }

    data->Devices = (DeviceData_t *)calloc(count > 0 ? count : 1, sizeof(DeviceData_t));
    if (data->Devices == NULL)
    {
        SetupDiDestroyDeviceInfoList(set);
        return 2;
    }

    for (index = 0; index < (DWORD)count && SetupDiEnumDeviceInfo(set, index, &info); index++)
    {
        DeviceData_t *device = &data->Devices[index];
        char instance[512] = "";
        SetupDiGetDeviceInstanceIdA(set, &info, instance, sizeof(instance), NULL);

        device->FriendlyName = registryProperty(set, &info, SPDRP_FRIENDLYNAME);
        device->DeviceDescription = registryProperty(set, &info, SPDRP_DEVICEDESC);
        device->BusReportedDeviceDesc = busReportedDescription(set, &info);
        device->InstanceID = copyString(instance);
        device->COMPort = portName(set, &info);
        device->IsABPI = device->BusReportedDeviceDesc != NULL && _stricmp(device->BusReportedDeviceDesc, "ABPI-20") == 0;
        data->DeviceNum++;
    }

    SetupDiDestroyDeviceInfoList(set);
    return 0;
}

__declspec(dllexport) int __cdecl freeComPorts(COMPortData_t *data)
{
    int i;
    if (data->Devices != NULL)
    {
        for (i = 0; i < data->DeviceNum; i++)
        {
            free(data->Devices[i].FriendlyName);
            free(data->Devices[i].DeviceDescription);
            free(data->Devices[i].BusReportedDeviceDesc);
            free(data->Devices[i].InstanceID);
            free(data->Devices[i].COMPort);
        }
        free(data->Devices);
    }
    data->Devices = NULL;
    data->DeviceNum = 0;
    return 0;
}
