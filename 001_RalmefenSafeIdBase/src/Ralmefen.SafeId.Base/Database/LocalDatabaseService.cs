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

        // Runs an action on the database; when it throws, the error is logged and failed is returned.
        private async Task<T> RunAsync<T>(Func<SQLiteAsyncConnection, Task<T>> action, T failed = default)
        {
            try
            {
                var database = await GetDatabase().ConfigureAwait(false);
                return await action(database).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _loggerService.Error(Tag, ex);
                return failed;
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

        public Task<bool> AddKeyValuePair(string key, string value, long expiryTime = 0, bool isExpire = false)
        {
            return RunAsync(async database =>
            {
                await database.InsertOrReplaceAsync(new DbKeyValuePair
                {
                    Key = key,
                    Value = value,
                    CreatedTime = DateTime.Now.Ticks,
                    ExpiryTime = expiryTime,
                    IsExpire = isExpire
                }).ConfigureAwait(false);

                return true;
            });
        }

        public Task<bool> RemoveKeyValuePair(string key)
        {
            return RunAsync(async database =>
            {
                await database.DeleteAsync<DbKeyValuePair>(key).ConfigureAwait(false);

                return true;
            });
        }

        public Task<KeyValue> GetKeyValueAsync(string key)
        {
            return RunAsync(async database =>
            {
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
            });
        }

        #endregion

        #region Tokens

        public Task<bool> DnAddToken(TokenModel token)
        {
            return RunAsync(async database =>
            {
                await database.InsertOrReplaceAsync(ToDbTokenModel(token)).ConfigureAwait(false);

                return true;
            });
        }

        public Task<bool> DnDeleteToken(Guid tokenId, bool isLocalDelete, bool removeFromDb = false, bool synced = false)
        {
            return RunAsync(async database =>
            {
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
            });
        }

        public Task<bool> DnDeleteTokenList()
        {
            return RunAsync(async database =>
            {
                await database.DeleteAllAsync<DbTokenModel>().ConfigureAwait(false);

                return true;
            });
        }

        public Task<bool> DnDeleteCloudTokenList()
        {
            return RunAsync(async database =>
            {
                await database.ExecuteAsync("DELETE FROM DbTokenModel WHERE LastBackupTime > 1").ConfigureAwait(false);

                return true;
            });
        }

        public Task<bool> DnCleanRemoteDataOnUnauthorize()
        {
            return RunAsync(async database =>
            {
                foreach (var key in RemoteDataKeys)
                {
                    await database.DeleteAsync<DbKeyValuePair>(key).ConfigureAwait(false);
                }

                return true;
            });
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

        public Task<long> DnEditTokenRuntimeData(TokenModel token, bool updateCounter)
        {
            return RunAsync(async database =>
            {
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
            }, -2L);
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

        public Task<bool> DnPrepareAllTokensForSync()
        {
            return RunAsync(async database =>
            {
                await database.ExecuteAsync("UPDATE DbTokenModel SET IsBackuped = 0, LastBackupTime = 0, WaitingForSync = 1 WHERE IsDeleted = 0").ConfigureAwait(false);

                return true;
            });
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

        public Task<List<TokenModel>> DnGetTokenList(bool getDeletes = false)
        {
            return RunAsync(async database =>
            {
                var items = getDeletes
                    ? await database.Table<DbTokenModel>().ToListAsync().ConfigureAwait(false)
                    : await database.Table<DbTokenModel>().Where(i => !i.IsDeleted).ToListAsync().ConfigureAwait(false);

                return items.Select(ToTokenModel).ToList();
            });
        }

        private Task<bool> UpdateToken(Guid tokenId, Action<DbTokenModel> update)
        {
            return RunAsync(async database =>
            {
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
            });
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

        public Task<bool> UpdatePreferenceItem(PreferenceItem cacheItem)
        {
            return RunAsync(async database =>
            {
                await database.InsertOrReplaceAsync(new DbPreferenceItem
                {
                    AccountId = cacheItem.AccountId,
                    DefaultValues = cacheItem.DefaultValues
                }).ConfigureAwait(false);

                return true;
            });
        }

        public Task<PreferenceItem> GetPreferenceItem(Guid accountId)
        {
            return RunAsync(async database =>
            {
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
            });
        }

        #endregion

        public Task DeleteEncryptedData()
        {
            return RunAsync(async database =>
            {
                await database.DeleteAllAsync<DbTokenModel>().ConfigureAwait(false);
                await database.DeleteAllAsync<DbKeyVaultBase>().ConfigureAwait(false);

                foreach (var key in EncryptedDataKeys)
                {
                    await database.DeleteAsync<DbKeyValuePair>(key).ConfigureAwait(false);
                }

                return true;
            });
        }

        #region Policies

        public Task<bool> AddOrEditPolicyItem(PolicyItem model)
        {
            return RunAsync(async database =>
            {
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
            });
        }

        public Task DeletePolicyItem(string id)
        {
            return RunAsync(async database =>
            {
                await database.DeleteAsync<DbPolicyItem>(Guid.Parse(id)).ConfigureAwait(false);

                return true;
            });
        }

        public Task<List<PolicyItem>> GetPolicyItems()
        {
            return RunAsync(async database =>
            {
                var items = await database.Table<DbPolicyItem>().ToListAsync().ConfigureAwait(false);

                return items.Select(ToPolicyItem).ToList();
            });
        }

        public Task<PolicyItem> GetPolicyItem(Guid id)
        {
            return RunAsync(async database =>
            {
                var item = await database.FindAsync<DbPolicyItem>(id).ConfigureAwait(false);

                return item == null ? null : ToPolicyItem(item);
            });
        }

        public Task<bool> UpdateLocalAndActivePolicies(string activeString, string localString)
        {
            return RunAsync(async database =>
            {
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
            });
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

        public Task<bool> AddItemToVault(KeyModel keyModel)
        {
            return RunAsync(async database =>
            {
                await database.InsertOrReplaceAsync(ToDbKeyVaultBase(keyModel)).ConfigureAwait(false);

                return true;
            });
        }

        public Task<bool> AddAccountToVault(Guid accountId, List<KeyModel> keyModelItems)
        {
            return RunAsync(async database =>
            {
                await database.RunInTransactionAsync(connection =>
                {
                    foreach (var keyModel in keyModelItems)
                    {
                        keyModel.AccountId = accountId;
                        connection.InsertOrReplace(ToDbKeyVaultBase(keyModel));
                    }
                }).ConfigureAwait(false);

                return true;
            });
        }

        public Task<bool> DeleteFromVault(Guid id)
        {
            return RunAsync(async database =>
            {
                await database.DeleteAsync<DbKeyVaultBase>(id).ConfigureAwait(false);

                return true;
            });
        }

        public Task<bool> DeleteAccountFromVault(Guid accountId)
        {
            return RunAsync(async database =>
            {
                await database.Table<DbKeyVaultBase>().DeleteAsync(i => i.AccountId == accountId).ConfigureAwait(false);

                return true;
            });
        }

        public Task<List<KeyModel>> GetAccountFromVault(Guid accountId)
        {
            return RunAsync(async database =>
            {
                var items = await database.Table<DbKeyVaultBase>().Where(i => i.AccountId == accountId).ToListAsync().ConfigureAwait(false);

                return items.Select(i => new KeyModel
                {
                    Id = i.Id,
                    AccountId = i.AccountId,
                    TokenId = i.TokenId,
                    Value = i.Value,
                    AuthenticationMethod = i.AuthenticationMethod
                }).ToList();
            });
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
