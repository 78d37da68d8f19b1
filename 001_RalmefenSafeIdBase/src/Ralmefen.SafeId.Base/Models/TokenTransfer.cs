/*
 * Defines token data in five groups: names, general display data, OTP parameters and secrets,
 * runtime counters, and policy. A flat TokenModel carries all of their fields, plus update times,
 * locally saved state and in-memory flags. Other code reads TokenModel directly: the display item
 * uses Issuer, OrganisationName, Hostsecret and OtpTap, and Policy decodes PinSafe and the PIN
 * fields.
 */
using System;

using Ralmefen.SafeID.Common.Models;
using Newtonsoft.Json;



namespace Ralmefen.SafeId.Base.Models
{
    #region New token structure

    public class NameTokenData
    {
        public string Issuer { get; set; }
        public string AccountName { get; set; }
        public string OrganisationName { get; set; }
    }

    public class GeneralTokenData
    {
        public string OrganisationId { get; set; }
        public string Appicon { get; set; }
        public string Applogo { get; set; }
        public string Appurl { get; set; }
        public string BackgroundColor { get; set; }
        public string TextColor { get; set; }
        public int MobileIdVersion { get; set; }
        public long CreatedTime { get; set; }
    }

    /// <summary>
    /// Groups the OTP parameters and secret strings. A non-empty Hostsecret here makes the token
    /// list hide the OTP.
    /// </summary>
    public class SecretTokenData
    {
        public OtpType Type { get; set; }
        public int Digits { get; set; }
        public int Period { get; set; }
        public string TkSn { get; set; }
        public string Secret { get; set; }
        public string Hostsecret { get; set; }
        public OtpHash Algorithm { get; set; }
        public string OCRASuite { get; set; }
    }

    public class RuntimeTokenData
    {
        public long Counter { get; set; }
        public long HostCounter { get; set; }
        public int DisplayOrder { get; set; }
    }

    /// <summary>
    /// PinSafe is the six-character digit string that Policy.GetPolicyFromTokenData decodes; any
    /// other length yields a default or null Policy.
    /// </summary>
    public class PolicyTokenData
    {
        public bool OtpTap { get; set; }
        public int OtpDsp { get; set; }
        public int PinReTryLimit { get; set; }
        public int AppIdle { get; set; }
        public UnlockMode TkAuth { get; set; }
        public int PinLen { get; set; }
        public string PinSafe { get; set; }
        public long TkExp { get; set; }
        public bool TkBak { get; set; }
        public bool TkMtd { get; set; }
        public int PinLife { get; set; }
        public int PinLock { get; set; }
    }

    /// <summary>
    /// Repeats every field of the five group classes with the same names and types. It adds update
    /// times for the name, general and runtime groups, local saved state and in-memory flags.
    /// </summary>
    public class TokenModel
    {
        /// <summary>
        /// Identifies the token; the sync view model copies this value as its own Id.
        /// </summary>
        public Guid Id { get; set; }

        public string Issuer { get; set; }
        public string AccountName { get; set; }
        public string OrganisationName { get; set; }
        public string OrganisationId { get; set; }
        public string Appicon { get; set; }
        public string Applogo { get; set; }
        public string Appurl { get; set; }
        public string BackgroundColor { get; set; }
        public string TextColor { get; set; }
        public OtpType Type { get; set; }
        public int Digits { get; set; }
        public int Period { get; set; }
        public string TkSn { get; set; }
        public string Secret { get; set; }
        public string Hostsecret { get; set; }
        public OtpHash Algorithm { get; set; }
        public string OCRASuite { get; set; }
        public int MobileIdVersion { get; set; }
        public long Counter { get; set; }
        public long HostCounter { get; set; }
        public int DisplayOrder { get; set; }

        public long LastNameDataUpdatedTime { get; set; }
        public long LastGeneralDataUpdatedTime { get; set; }
        public long LastRuntimeDataUpdatedTime { get; set; }
        public long CreatedTime { get; set; }

        /// <summary>
        /// Policy.GetPolicyFromTokenData copies PinLen, PinLife, PinReTryLimit, PinLock and AppIdle
        /// from this block unchanged.
        /// </summary>
        public bool OtpTap { get; set; }
        public int OtpDsp { get; set; }
        public int PinReTryLimit { get; set; }
        public int AppIdle { get; set; }
        public UnlockMode TkAuth { get; set; }
        public int PinLen { get; set; }
        public string PinSafe { get; set; }
        public long TkExp { get; set; }
        public bool TkBak { get; set; }
        public bool TkMtd { get; set; }
        public int PinLife { get; set; }
        public int PinLock { get; set; }

        /// <summary>
        /// True for UnlockMode.Bio or UnlockMode.Any; Policy copies this value into
        /// RequireBiometricUnlock.
        /// </summary>
        public bool IsBioAuthSupported { get { return TkAuth == UnlockMode.Bio || TkAuth == UnlockMode.Any; } }
        
        //local saved
        public bool IsBackuped { get; set; }
        public bool IsLocalDelete { get; set; }
        public long LastBackupTime { get; set; }
        public bool IsDeleted { get; set; }
        public bool WaitingForSync { get; set; }

        //mem data
        public bool Decrypted { get; set; }
        public bool ServerOTPVerified { get; set; }
    }

    #endregion
    
}
