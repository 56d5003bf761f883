/*
 * Supplies secure FTP defaults. FTP_Init writes license values onto a connection and sets its
 * server validation from FTP_GetDefaultSecureServerValidation. FTP_GetDefaultSecureProtocol picks
 * a protocol by device type, and FTPCommon tells whether a protocol is one of the three secure
 * kinds.
 */
using System;
using EnterpriseDT.Net.Ftp;
using BelsaNex.ViewModels;

namespace BelsaNex
{
    public static class GlobalSettings
    {
        public static void FTP_Init(SecureFTPConnection connection)
        {
            connection.LicenseOwner = @"YOUR_LICENSE_OWNER";
            connection.LicenseKey   = @"YOUR_LICENSE_KEY";

            connection.ServerValidation = FTP_GetDefaultSecureServerValidation();
        }
         
        /// <summary>
        /// Returns default FTP protocol to use for the given device type
        /// </summary>
        public static FileTransferProtocol FTP_GetDefaultSecureProtocol(Type deviceType)
        {
            // A null type, or any type other than the two checked below, falls through to FTPS
            // explicit.
            if (deviceType != null) 
            {
                if(deviceType == typeof(TechPointDevice)) 
                    return FileTransferProtocol.SFTP;
                
                // Only this device type reads the application setting, so changing that setting
                // has no effect on other types.
                if(deviceType == typeof(TechNodeDevice))
                    return Properties.Settings.Default.FTP_DefaultSecureProtocol;
            }
 
            return FileTransferProtocol.FTPSExplicit;
        }

        public static SecureFTPServerValidationType FTP_GetDefaultSecureServerValidation()
        {
            var validation = Properties.Settings.Default.FTP_DefaultSecureServerValidation;

            // A configured value of None becomes Automatic; any other configured value is returned
            // unchanged.
            if (validation == SecureFTPServerValidationType.None) //Never skip server validation
                return SecureFTPServerValidationType.Automatic;

            return validation;
        }
    }
            
    // Secure FTP common
    public static class FTPCommon
    {
        public static bool IsSecureProtocol(FileTransferProtocol protocol)
        {
            return (protocol == FileTransferProtocol.FTPSExplicit) || (protocol == FileTransferProtocol.FTPSImplicit) || (protocol == FileTransferProtocol.SFTP);
        }
    }
}
