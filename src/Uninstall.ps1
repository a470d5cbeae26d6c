# Undoes what Setup installs: the two shortcuts, the HKCU Uninstall key and the install folder, which
# is the folder that holds this script. What is already gone is no error.
$name = 'SOLVANEX-Weblink'
foreach ($folder in 'DesktopDirectory', 'Programs') {
    $link = [IO.Path]::Combine([Environment]::GetFolderPath($folder), "$name.lnk")
    Remove-Item -LiteralPath $link -Force -ErrorAction SilentlyContinue
}
Remove-Item -LiteralPath "HKCU:\Software\Microsoft\Windows\CurrentVersion\Uninstall\$name" -Recurse -Force -ErrorAction SilentlyContinue
Remove-Item -LiteralPath $PSScriptRoot -Recurse -Force
