/*
 * Reads the Windows registry from the local-machine or current-user hive. It reads single values
 * as strings and lists ODBC data source names whose driver value matches given driver names. The
 * readers open keys inside using blocks so each handle is released before they return.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Uteis.Comum
{
    public static class ControleRegistro
    {
        public const int HKLM = 1;
        public const int HKCU = 2;

        private const String CAMINHO_ODBC = @"Software\ODBC\ODBC.INI\ODBC Data Sources";

        /// <summary>
        /// Any aiTipoRegistro other than HKLM opens the path under the current-user hive, so 2, and
        /// also 0 or 3, select HKCU. Returns null when the subkey does not exist. The caller owns
        /// the returned key and must dispose it.
        /// </summary>
        public static RegistryKey getChave(string asDiretorioChave, int aiTipoRegistro = HKLM)
        {
            RegistryKey key;

            if (aiTipoRegistro == HKLM)
            {
                key = Registry.LocalMachine.OpenSubKey(asDiretorioChave);
            }
            else
            {
                key = Registry.CurrentUser.OpenSubKey(asDiretorioChave);
            }

            return key;
        }

        /// <summary>
        /// Returns an empty string when the key path or the value does not exist.
        /// </summary>
        public static string getValorRegistro(string asCaminhoChave, string asChave, int aiTipoRegistro = HKLM)
        {
            String lsRetorno = "";

            using (RegistryKey key = getChave(asCaminhoChave, aiTipoRegistro))
            {
                if (key != null)
                {
                    // GetValue returns the "" default when the value name is absent. Non-string
                    // data such as a DWORD comes back through ToString, so 1 becomes "1".
                    lsRetorno = key.GetValue(asChave, "").ToString();
                }
            }

            return lsRetorno;
        }

        /// <summary>
        /// Lists data source names from the local-machine hive only. A name is kept when its driver
        /// value compares equal to "SQL Anywhere 16" through Utils.compararString, a result of 0
        /// counting as a match. An absent ODBC key yields an empty array.
        /// </summary>
        public static String[] getConexoesODBC()
        {
            List<String> laLista = new List<string>();

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(CAMINHO_ODBC))
            {
                if (key != null)
                {
                    foreach (String lsConexao in key.GetValueNames())
                    {
                        if (Utils.compararString(key.GetValue(lsConexao).ToString(), "SQL Anywhere 16") == 0)
                        {
                            laLista.Add(lsConexao);
                        }
                    }
                }
            }

            return laLista.ToArray();
        }

        /// <summary>
        /// Like getConexoesODBC, but accepts five driver names and reads the local-machine hive
        /// first, then the current-user hive; a name present in both hives appears twice. Each hive
        /// is read in its own try block. A failure in one, such as a missing key leaving key null,
        /// drops only that hive's remaining names and keeps those already added.
        /// </summary>
        public static String[] getTodasConexoesODBC()
        {
            List<String> laLista = new List<string>();

            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(CAMINHO_ODBC))
                {
                    foreach (String lsConexao in key.GetValueNames())
                    {
                        if (Utils.compararString(key.GetValue(lsConexao).ToString(), "SQL Anywhere 16") == 0 ||
                            Utils.compararString(key.GetValue(lsConexao).ToString(), "Sybase SQL Anywhere 5.0") == 0 ||
                            Utils.compararString(key.GetValue(lsConexao).ToString(), "Adaptive Server Anywhere 6.0") == 0 ||
                            Utils.compararString(key.GetValue(lsConexao).ToString(), "Adaptive Server Anywhere 7.0") == 0 ||
                            Utils.compararString(key.GetValue(lsConexao).ToString(), "Adaptive Server Anywhere 9.0") == 0)
                        {
                            laLista.Add(lsConexao);
                        }
                    }
                }
            }
            catch (Exception ex)
            { 
            }

            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(CAMINHO_ODBC))
                {
                    foreach (String lsConexao in key.GetValueNames())
                    {
                        if (Utils.compararString(key.GetValue(lsConexao).ToString(), "SQL Anywhere 16") == 0 ||
                            Utils.compararString(key.GetValue(lsConexao).ToString(), "Sybase SQL Anywhere 5.0") == 0 ||
                            Utils.compararString(key.GetValue(lsConexao).ToString(), "Adaptive Server Anywhere 6.0") == 0 ||
                            Utils.compararString(key.GetValue(lsConexao).ToString(), "Adaptive Server Anywhere 7.0") == 0 ||
                            Utils.compararString(key.GetValue(lsConexao).ToString(), "Adaptive Server Anywhere 9.0") == 0)
                        {
                            laLista.Add(lsConexao);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }

            return laLista.ToArray();
        }
    }
}
