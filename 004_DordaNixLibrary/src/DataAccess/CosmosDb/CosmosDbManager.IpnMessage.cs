/*
 * Saves IPN message documents under customer "0". SetStandardFields assigns an IpnMessageId from
 * GetNextId when it is 0, and builds the document id as "{Type}_{IpnMessageId}" before the base
 * save.
 */
using System;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using System.Threading.Tasks;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.CosmosDb
{
    public partial class CosmosDbManager: BaseCosmosDbManager, IDbManager
    {

        public Task<bool> SaveIpnMessage(IpnMessage model)
        {
            SetStandardFields(model);
            return base.SaveAsync(model);
        }

        private void SetStandardFields(IpnMessage model)
        {
            //Dordanix staff use customerId of zero
            model.CustomerId = "0";

            model.Type = DocumentTypeEnum.IpnMessage.ToString();
            if (model.IpnMessageId == 0)
            {
                model.IpnMessageId = GetNextId(model.CustomerId, DocumentTypeEnum.IpnMessage);
            }
            model.id = $"{model.Type}_{model.IpnMessageId}";
        }

    }
}
