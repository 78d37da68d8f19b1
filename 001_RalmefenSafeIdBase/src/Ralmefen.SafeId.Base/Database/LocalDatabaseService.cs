using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Models;
using SQLite;

namespace Ralmefen.SafeId.Base.Database
{
    public class LocalDatabaseService : ILocalDatabaseService
    {
        private const string Tag = "LocalDatabaseService";
        private const string DatabaseFileName = "safeid.db3";
        private const string CurrentDatabaseVersion = "1";

        private static readonly string[] EncryptedDataKeys =
        {
            DbConstants.DnAppMasterKey1,
            DbConstants.DnAppMasterKey2,
            DbConstants.DnAppBackupMasterKey1,
            DbConstants.DnAppBackupMasterKey2,
            DbConstants.DnAppLoginEncryptCheckKey1,
            DbConstants.DnAppLoginEncryptCheckKey2,
            DbConstants.CloudEncryptionKey,
            DbConstants.DeviceLoginCodeKey
        };

        private static readonly string[] RemoteDataKeys =
        {
            DbConstants.RemoteDeviceListKey,
            DbConstants.RemoteIdentitiesListKey,
            DbConstants.CloudAccessToken
        };

        private readonly IDeviceService _deviceService;
        private readonly ILoggerService _loggerService;
        private readonly SemaphoreSlim _databaseLock = new SemaphoreSlim(1, 1);

        private SQLiteAsyncConnection _database;

        public LocalDatabaseService(IDeviceService deviceService, ILoggerService loggerService)
        {
            _deviceService = deviceService;
            _loggerService = loggerService;
        }

        public string LocalDbPath()
        {
            return Path.Combine(_deviceService.LocalDataPath, DatabaseFileName);
        }

        private async Task<SQLiteAsyncConnection> GetDatabase()
        {
            await _databaseLock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (_database != null)
                {
                    return _database;
                }

                Directory.CreateDirectory(_deviceService.LocalDataPath);

                var database = new SQLiteAsyncConnection(LocalDbPath());
                await database.CreateTablesAsync(CreateFlags.None,
                    typeof(DbSystemData),
                    typeof(DbKeyValuePair),
                    typeof(DbTokenModel),
                    typeof(DbPolicyItem),
                    typeof(DbPreferenceItem),
                    typeof(DbKeyVaultBase)).ConfigureAwait(false);

                if (await database.Table<DbSystemData>().CountAsync().ConfigureAwait(false) == 0)
                {
                    await database.InsertAsync(new DbSystemData
                    {
                        DatabaseVersion = CurrentDatabaseVersion,
                        AppVersion = _deviceService.GetAppVersion()
                    }).ConfigureAwait(false);
                }

                _database = database;

                return _database;
            }
            finally
            {
                _databaseLock.Release();
            }
        }

        public async Task<bool> DeleteSQLiteDatabase()
        {
            await _databaseLock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (_database != null)
                {
                    await _database.CloseAsync().ConfigureAwait(false);
                    _database = null;
                }

                var path = LocalDbPath();
                if (File.Exists(path))
                {
                    File.Delete(path);
                }

                return true;
            }
            catch (Exception ex)
            {
                _loggerService.Error(Tag, ex);
                return false;
            }
            finally
            {
                _databaseLock.Release();
            }
        }

        #region Key value

        public async Task<bool> AddKeyValuePair(string key, string value, long expiryTime = 0, bool isExpire = false)
        {
            try
            {
                var database = await GetDatabase().ConfigureAwait(false);
                await database.InsertOrReplaceAsync(new DbKeyValuePair
                {
                    Key = key,
                    Value = value,
                    CreatedTime = DateTime.Now.Ticks,
                    ExpiryTime = expiryTime,
                    IsExpire = isExpire
                }).ConfigureAwait(false);

                return true;
            }
            catch (Exception ex)
            {
                _loggerService.Error(Tag, ex);
                return false;
            }
        }

        public async Task<bool> RemoveKeyValuePair(string key)
        {
            try
            {
                var database = await GetDatabase().ConfigureAwait(false);
                await database.DeleteAsync<DbKeyValuePair>(key).ConfigureAwait(false);

                return true;
            }
            catch (Exception ex)
            {
                _loggerService.Error(Tag, ex);
                return false;
            }
        }

        public async Task<KeyValue> GetKeyValueAsync(string key)
        {
            try
            {
                var database = await GetDatabase().ConfigureAwait(false);
                var item = await database.FindAsync<DbKeyValuePair>(key).ConfigureAwait(false);

                if (item == null)
                {
                    return null;
                }

                if (item.IsExpire && item.ExpiryTime < DateTime.Now.Ticks)
                {
                    await database.DeleteAsync<DbKeyValuePair>(key).ConfigureAwait(false);
                    return null;
                }

                return new KeyValue
                {
                    Key = item.Key,
                    Value = item.Value,
                    CreatedTime = item.CreatedTime,
                    ExpiryTime = item.ExpiryTime,
                    IsExpire = item.IsExpire
                };
            }
            catch (Exception ex)
            {
                _loggerService.Error(Tag, ex);
                return null;
            }
        }

        #endregion

        #region Tokens

        public async Task<bool> DnAddToken(TokenModel token)
        {
            try
            {
                var database = await GetDatabase().ConfigureAwait(false);
                await database.InsertOrReplaceAsync(ToDbTokenModel(token)).ConfigureAwait(false);

                return true;
            }
            catch (Exception ex)
            {
                _loggerService.Error(Tag, ex);
                return false;
            }
        }

        public async Task<bool> DnDeleteToken(Guid tokenId, bool isLocalDelete, bool removeFromDb = false, bool synced = false)
        {
            try
            {
                var database = await GetDatabase().ConfigureAwait(false);

                if (removeFromDb)
                {
                    await database.DeleteAsync<DbTokenModel>(tokenId).ConfigureAwait(false);
                    return true;
                }

                var item = await database.FindAsync<DbTokenModel>(tokenId).ConfigureAwait(false);
                if (item == null)
                {
                    return false;
                }

                item.IsLocalDelete = isLocalDelete;
                item.WaitingForSync = !synced;
                item.IsDeleted = true;
                item.Hostsecret = null;
                item.Secret = null;
                item.Appicon = null;
                item.Applogo = null;
                item.Appurl = null;

                return await database.UpdateAsync(item).ConfigureAwait(false) > 0;
            }
            catch (Exception ex)
            {
                _loggerService.Error(Tag, ex);
                return false;
            }
        }

        public async Task<bool> DnDeleteTokenList()
        {
            try
            {
                var database = await GetDatabase().ConfigureAwait(false);
                await database.DeleteAllAsync<DbTokenModel>().ConfigureAwait(false);

                return true;
            }
            catch (Exception ex)
            {
                _loggerService.Error(Tag, ex);
                return false;
            }
        }

        public async Task<bool> DnDeleteCloudTokenList()
        {
            try
            {
                var database = await GetDatabase().ConfigureAwait(false);
                await database.ExecuteAsync("DELETE FROM DbTokenModel WHERE LastBackupTime > 1").ConfigureAwait(false);

                return true;
            }
            catch (Exception ex)
            {
                _loggerService.Error(Tag, ex);
                return false;
            }
        }

        public async Task<bool> DnCleanRemoteDataOnUnauthorize()
        {
            try
            {
                var database = await GetDatabase().ConfigureAwait(false);
                foreach (var key in RemoteDataKeys)
                {
                    await database.DeleteAsync<DbKeyValuePair>(key).ConfigureAwait(false);
                }

                return true;
            }
            catch (Exception ex)
            {
                _loggerService.Error(Tag, ex);
                return false;
            }
        }

        public Task<bool> DnEditTokenNameData(TokenModel token)
        {
            return UpdateToken(token.Id, item =>
            {
                item.Issuer = token.Issuer;
                item.AccountName = token.AccountName;
                item.OrganisationName = token.OrganisationName;
                item.LastNameDataUpdatedTime = token.LastNameDataUpdatedTime;
                item.WaitingForSync = token.WaitingForSync;
            });
        }

        public Task<bool> DnEditTokenGeneralData(TokenModel token)
        {
            return UpdateToken(token.Id, item =>
            {
                SetGeneralData(item, token);
                item.WaitingForSync = token.WaitingForSync;
            });
        }

        public async Task<long> DnEditTokenRuntimeData(TokenModel token, bool updateCounter)
        {
            try
            {
                var database = await GetDatabase().ConfigureAwait(false);
                long newCounter = -2;

                await database.RunInTransactionAsync(connection =>
                {
                    var item = connection.Find<DbTokenModel>(token.Id);
                    if (item == null)
                    {
                        return;
                    }

                    item.Counter = updateCounter ? item.Counter + 1 : token.Counter;
                    item.HostCounter = token.HostCounter;
                    item.DisplayOrder = token.DisplayOrder;
                    item.LastRuntimeDataUpdatedTime = token.LastRuntimeDataUpdatedTime;
                    item.WaitingForSync = token.WaitingForSync;

                    if (connection.Update(item) > 0)
                    {
                        newCounter = item.Counter;
                    }
                }).ConfigureAwait(false);

                return newCounter;
            }
            catch (Exception ex)
            {
                _loggerService.Error(Tag, ex);
                return -2;
            }
        }

        public Task<bool> DnEditTokenRuntimeDataHostCounter(TokenModel token)
        {
            return UpdateToken(token.Id, item =>
            {
                item.HostCounter = token.HostCounter;
                item.LastRuntimeDataUpdatedTime = token.LastRuntimeDataUpdatedTime;
                item.WaitingForSync = token.WaitingForSync;
            });
        }

        public Task<bool> DnUpdateTokenBackupData(TokenModel token)
        {
            return UpdateToken(token.Id, item =>
            {
                item.IsBackuped = token.IsBackuped;
                item.LastBackupTime = token.LastBackupTime;
                item.WaitingForSync = token.WaitingForSync;
            });
        }

        public async Task<bool> DnPrepareAllTokensForSync()
        {
            try
            {
                var database = await GetDatabase().ConfigureAwait(false);
                await database.ExecuteAsync("UPDATE DbTokenModel SET IsBackuped = 0, LastBackupTime = 0, WaitingForSync = 1 WHERE IsDeleted = 0").ConfigureAwait(false);

                return true;
            }
            catch (Exception ex)
            {
                _loggerService.Error(Tag, ex);
                return false;
            }
        }

        public Task<bool> DnSaveTokenFromRemote(TokenSyncModel item)
        {
            var token = item.Token;

            return UpdateToken(token.Id, dbToken =>
            {
                if (item.NameDataChanged)
                {
                    dbToken.Issuer = token.Issuer;
                    dbToken.AccountName = token.AccountName;
                    dbToken.OrganisationName = token.OrganisationName;
                    dbToken.LastNameDataUpdatedTime = token.LastNameDataUpdatedTime;
                }

                if (item.GeneralDataChanged)
                {
                    SetGeneralData(dbToken, token);
                }

                if (item.RuntimeDataChanged)
                {
                    dbToken.Counter = token.Counter;
                    dbToken.HostCounter = token.HostCounter;
                    dbToken.DisplayOrder = token.DisplayOrder;
                    dbToken.LastRuntimeDataUpdatedTime = token.LastRuntimeDataUpdatedTime;
                }

                SetBackedUp(dbToken);
            });
        }

        public Task<bool> DnSaveTokenFromRemoteViaCacheService(TokenSyncModel item)
        {
            return UpdateToken(item.Token.Id, SetBackedUp);
        }

        public async Task<List<TokenModel>> DnGetTokenList(bool getDeletes = false)
        {
            try
            {
                var database = await GetDatabase().ConfigureAwait(false);
                var items = getDeletes
                    ? await database.Table<DbTokenModel>().ToListAsync().ConfigureAwait(false)
                    : await database.Table<DbTokenModel>().Where(i => !i.IsDeleted).ToListAsync().ConfigureAwait(false);

                return items.Select(ToTokenModel).ToList();
            }
            catch (Exception ex)
            {
                _loggerService.Error(Tag, ex);
                return null;
            }
        }

        private async Task<bool> UpdateToken(Guid tokenId, Action<DbTokenModel> update)
        {
            try
            {
                var database = await GetDatabase().ConfigureAwait(false);
                var updated = false;

                await database.RunInTransactionAsync(connection =>
                {
                    var item = connection.Find<DbTokenModel>(tokenId);
                    if (item == null)
                    {
                        return;
                    }

                    update(item);
                    updated = connection.Update(item) > 0;
                }).ConfigureAwait(false);

                return updated;
            }
            catch (Exception ex)
            {
                _loggerService.Error(Tag, ex);
                return false;
            }
        }

        private static void SetGeneralData(DbTokenModel item, TokenModel token)
        {
            item.Appicon = token.Appicon;
            item.Applogo = token.Applogo;
            item.Appurl = token.Appurl;
            item.BackgroundColor = token.BackgroundColor;
            item.TextColor = token.TextColor;
            item.OrganisationId = token.OrganisationId;
            item.MobileIdVersion = token.MobileIdVersion;
            item.LastGeneralDataUpdatedTime = token.LastGeneralDataUpdatedTime;
        }

        private static void SetBackedUp(DbTokenModel item)
        {
            item.IsBackuped = true;
            item.LastBackupTime = DateTimeOffset.UtcNow.Ticks;
            item.WaitingForSync = false;
        }

        private static DbTokenModel ToDbTokenModel(TokenModel token)
        {
            return new DbTokenModel
            {
                Id = token.Id,
                Issuer = token.Issuer,
                AccountName = token.AccountName,
                OrganisationName = token.OrganisationName,
                OrganisationId = token.OrganisationId,
                Appicon = token.Appicon,
                Applogo = token.Applogo,
                Appurl = token.Appurl,
                Type = (int)token.Type,
                Digits = token.Digits,
                Period = token.Period,
                IsDeleted = token.IsDeleted,
                WaitingForSync = token.WaitingForSync,
                Counter = token.Counter,
                HostCounter = token.HostCounter,
                Secret = token.Secret,
                Hostsecret = token.Hostsecret,
                OtpTap = token.OtpTap,
                OtpDsp = token.OtpDsp,
                AppIdle = token.AppIdle,
                Algorithm = (int)token.Algorithm,
                PinReTryLimit = token.PinReTryLimit,
                TkAuth = (int)token.TkAuth,
                PinLen = token.PinLen,
                PinSafe = token.PinSafe,
                TkSn = token.TkSn,
                TkExp = token.TkExp,
                LastBackupTime = token.LastBackupTime,
                TkBak = token.TkBak,
                PinLife = token.PinLife,
                PinLock = token.PinLock,
                TkMtd = token.TkMtd,
                IsBackuped = token.IsBackuped,
                IsLocalDelete = token.IsLocalDelete,
                DisplayOrder = token.DisplayOrder,
                BackgroundColor = token.BackgroundColor,
                TextColor = token.TextColor,
                CreatedTime = token.CreatedTime,
                LastNameDataUpdatedTime = token.LastNameDataUpdatedTime,
                LastGeneralDataUpdatedTime = token.LastGeneralDataUpdatedTime,
                LastRuntimeDataUpdatedTime = token.LastRuntimeDataUpdatedTime,
                MobileIdVersion = token.MobileIdVersion,
                OCRASuite = token.OCRASuite
            };
        }

        private static TokenModel ToTokenModel(DbTokenModel item)
        {
            return new TokenModel
            {
                Id = item.Id,
                Issuer = item.Issuer,
                AccountName = item.AccountName,
                OrganisationName = item.OrganisationName,
                OrganisationId = item.OrganisationId,
                Appicon = item.Appicon,
                Applogo = item.Applogo,
                Appurl = item.Appurl,
                BackgroundColor = item.BackgroundColor,
                TextColor = item.TextColor,
                Type = (OtpType)item.Type,
                Digits = item.Digits,
                Period = item.Period,
                TkSn = item.TkSn,
                Secret = item.Secret,
                Hostsecret = item.Hostsecret,
                Algorithm = (OtpHash)item.Algorithm,
                OCRASuite = item.OCRASuite,
                MobileIdVersion = item.MobileIdVersion,
                Counter = item.Counter,
                HostCounter = item.HostCounter,
                DisplayOrder = item.DisplayOrder,
                LastNameDataUpdatedTime = item.LastNameDataUpdatedTime,
                LastGeneralDataUpdatedTime = item.LastGeneralDataUpdatedTime,
                LastRuntimeDataUpdatedTime = item.LastRuntimeDataUpdatedTime,
                CreatedTime = item.CreatedTime,
                OtpTap = item.OtpTap,
                OtpDsp = item.OtpDsp,
                PinReTryLimit = item.PinReTryLimit,
                AppIdle = item.AppIdle,
                TkAuth = (UnlockMode)item.TkAuth,
                PinLen = item.PinLen,
                PinSafe = item.PinSafe,
                TkExp = item.TkExp,
                TkBak = item.TkBak,
                TkMtd = item.TkMtd,
                PinLife = item.PinLife,
                PinLock = item.PinLock,
                IsBackuped = item.IsBackuped,
                IsLocalDelete = item.IsLocalDelete,
                LastBackupTime = item.LastBackupTime,
                IsDeleted = item.IsDeleted,
                WaitingForSync = item.WaitingForSync
            };
        }

        #endregion

        #region Preferences

        public async Task<bool> UpdatePreferenceItem(PreferenceItem cacheItem)
        {
            try
            {
                var database = await GetDatabase().ConfigureAwait(false);
                await database.InsertOrReplaceAsync(new DbPreferenceItem
                {
                    AccountId = cacheItem.AccountId,
                    DefaultValues = cacheItem.DefaultValues
                }).ConfigureAwait(false);

                return true;
            }
            catch (Exception ex)
            {
                _loggerService.Error(Tag, ex);
                return false;
            }
        }

        public async Task<PreferenceItem> GetPreferenceItem(Guid accountId)
        {
            try
            {
                var database = await GetDatabase().ConfigureAwait(false);
                var item = await database.FindAsync<DbPreferenceItem>(accountId).ConfigureAwait(false);

                if (item == null)
                {
                    return null;
                }

                return new PreferenceItem
                {
                    AccountId = item.AccountId,
                    DefaultValues = item.DefaultValues
                };
            }
            catch (Exception ex)
            {
                _loggerService.Error(Tag, ex);
                return null;
            }
        }

        #endregion

        public async Task DeleteEncryptedData()
        {
            try
            {
                var database = await GetDatabase().ConfigureAwait(false);

                await database.DeleteAllAsync<DbTokenModel>().ConfigureAwait(false);
                await database.DeleteAllAsync<DbKeyVaultBase>().ConfigureAwait(false);

                foreach (var key in EncryptedDataKeys)
                {
                    await database.DeleteAsync<DbKeyValuePair>(key).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                _loggerService.Error(Tag, ex);
            }
        }

        #region Policies

        public async Task<bool> AddOrEditPolicyItem(PolicyItem model)
        {
            try
            {
                var database = await GetDatabase().ConfigureAwait(false);
                await database.InsertOrReplaceAsync(new DbPolicyItem
                {
                    Id = model.Id,
                    AccountName = model.AccountName,
                    IsLocal = model.IsLocal,
                    PolicyString = model.PolicyString,
                    CreatedTime = model.CreatedTime,
                    LastUpdatedTime = model.LastUpdatedTime
                }).ConfigureAwait(false);

                return true;
            }
            catch (Exception ex)
            {
                _loggerService.Error(Tag, ex);
                return false;
            }
        }

        public async Task DeletePolicyItem(string id)
        {
            try
            {
                var database = await GetDatabase().ConfigureAwait(false);
                await database.DeleteAsync<DbPolicyItem>(Guid.Parse(id)).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _loggerService.Error(Tag, ex);
            }
        }

        public async Task<List<PolicyItem>> GetPolicyItems()
        {
            try
            {
                var database = await GetDatabase().ConfigureAwait(false);
                var items = await database.Table<DbPolicyItem>().ToListAsync().ConfigureAwait(false);

                return items.Select(ToPolicyItem).ToList();
            }
            catch (Exception ex)
            {
                _loggerService.Error(Tag, ex);
                return null;
            }
        }

        public async Task<PolicyItem> GetPolicyItem(Guid id)
        {
            try
            {
                var database = await GetDatabase().ConfigureAwait(false);
                var item = await database.FindAsync<DbPolicyItem>(id).ConfigureAwait(false);

                return item == null ? null : ToPolicyItem(item);
            }
            catch (Exception ex)
            {
                _loggerService.Error(Tag, ex);
                return null;
            }
        }

        public async Task<bool> UpdateLocalAndActivePolicies(string activeString, string localString)
        {
            try
            {
                var database = await GetDatabase().ConfigureAwait(false);
                var now = DateTime.Now.Ticks;

                await database.RunInTransactionAsync(connection =>
                {
                    connection.InsertOrReplace(new DbKeyValuePair
                    {
                        Key = DbConstants.ActivePolicyKey,
                        Value = activeString,
                        CreatedTime = now
                    });

                    var localPolicy = connection.Table<DbPolicyItem>().FirstOrDefault(i => i.IsLocal);
                    if (localPolicy == null)
                    {
                        connection.Insert(new DbPolicyItem
                        {
                            Id = Guid.NewGuid(),
                            IsLocal = true,
                            PolicyString = localString,
                            CreatedTime = now,
                            LastUpdatedTime = now
                        });
                    }
                    else
                    {
                        localPolicy.PolicyString = localString;
                        localPolicy.LastUpdatedTime = now;
                        connection.Update(localPolicy);
                    }
                }).ConfigureAwait(false);

                return true;
            }
            catch (Exception ex)
            {
                _loggerService.Error(Tag, ex);
                return false;
            }
        }

        private static PolicyItem ToPolicyItem(DbPolicyItem item)
        {
            return new PolicyItem
            {
                Id = item.Id,
                AccountName = item.AccountName,
                IsLocal = item.IsLocal,
                PolicyString = item.PolicyString,
                CreatedTime = item.CreatedTime,
                LastUpdatedTime = item.LastUpdatedTime
            };
        }

        #endregion

        #region Vault

        public async Task<bool> AddItemToVault(KeyModel keyVaultBase)
        {
            try
            {
                var database = await GetDatabase().ConfigureAwait(false);
                await database.InsertOrReplaceAsync(ToDbKeyVaultBase(keyVaultBase)).ConfigureAwait(false);

                return true;
            }
            catch (Exception ex)
            {
                _loggerService.Error(Tag, ex);
                return false;
            }
        }

        public async Task<bool> AddAccountToVault(Guid accountId, List<KeyModel> keyModelItems)
        {
            try
            {
                var database = await GetDatabase().ConfigureAwait(false);

                await database.RunInTransactionAsync(connection =>
                {
                    foreach (var keyModel in keyModelItems)
                    {
                        keyModel.AccountId = accountId;
                        connection.InsertOrReplace(ToDbKeyVaultBase(keyModel));
                    }
                }).ConfigureAwait(false);

                return true;
            }
            catch (Exception ex)
            {
                _loggerService.Error(Tag, ex);
                return false;
            }
        }

        public async Task<bool> DeleteFromVault(Guid id)
        {
            try
            {
                var database = await GetDatabase().ConfigureAwait(false);
                await database.DeleteAsync<DbKeyVaultBase>(id).ConfigureAwait(false);

                return true;
            }
            catch (Exception ex)
            {
                _loggerService.Error(Tag, ex);
                return false;
            }
        }

        public async Task<bool> DeleteAccountFromVault(Guid accountId)
        {
            try
            {
                var database = await GetDatabase().ConfigureAwait(false);
                await database.Table<DbKeyVaultBase>().DeleteAsync(i => i.AccountId == accountId).ConfigureAwait(false);

                return true;
            }
            catch (Exception ex)
            {
                _loggerService.Error(Tag, ex);
                return false;
            }
        }

        public async Task<List<KeyModel>> GetAccountFromVault(Guid accountId)
        {
            try
            {
                var database = await GetDatabase().ConfigureAwait(false);
                var items = await database.Table<DbKeyVaultBase>().Where(i => i.AccountId == accountId).ToListAsync().ConfigureAwait(false);

                return items.Select(i => new KeyModel
                {
                    Id = i.Id,
                    AccountId = i.AccountId,
                    TokenId = i.TokenId,
                    Value = i.Value,
                    AuthenticationMethod = i.AuthenticationMethod
                }).ToList();
            }
            catch (Exception ex)
            {
                _loggerService.Error(Tag, ex);
                return null;
            }
        }

        private static DbKeyVaultBase ToDbKeyVaultBase(KeyModel keyModel)
        {
            return new DbKeyVaultBase
            {
                Id = keyModel.Id,
                AccountId = keyModel.AccountId,
                TokenId = keyModel.TokenId,
                Value = keyModel.Value,
                AuthenticationMethod = keyModel.AuthenticationMethod
            };
        }

        #endregion
    }
}
