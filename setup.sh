#!/usr/bin/env bash
# Installs Mono with its service host (mono-service), and lets Mono read back the settings section
# that ProjectInstaller encrypts: Mono's CryptoConfig has no name for the section's aes256-cbc.
set -e
if ! command -v mono-service >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel mono-4.0-service
fi
config=/etc/mono/4.5/machine.config
if ! grep -q 'xmlenc#aes256-cbc' "$config"; then
    sed -i -e 's|<cryptoClasses>|&\n<cryptoClass aes256="System.Security.Cryptography.RijndaelManaged, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" />|' \
        -e 's|<nameEntry name="MD2" class="monoMD2" />|&\n<nameEntry name="http://www.w3.org/2001/04/xmlenc#aes256-cbc" class="aes256" />|' "$config"
fi
