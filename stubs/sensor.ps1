# Stand-in for the sensor that Display3DModel reads over a serial port: the sensor is a device and is
# not rebuilt here. For Windows PowerShell. Each line typed as "<azimuth> <pitch>" is written to -Port
# as one frame, START, "PITCH: <pitch>" CR LF, "AZIMUTH: <azimuth>" CR LF, STOP; the end of input closes it.
param(
    [Parameter(Mandatory = $true)][string]$Port,
    [int]$Baud = 14400
)

$serial = New-Object System.IO.Ports.SerialPort $Port, $Baud
$serial.Open()
try
{
    while ($null -ne ($line = [Console]::In.ReadLine()))
    {
        $values = $line.Split([char[]]' ', [StringSplitOptions]::RemoveEmptyEntries)
        if ($values.Length -ne 2) { continue } # not azimuth and pitch - write nothing

        $serial.Write("START" + "PITCH: " + $values[1] + "`r`n" + "AZIMUTH: " + $values[0] + "`r`n" + "STOP")
    }
}
finally
{
    $serial.Close()
}
