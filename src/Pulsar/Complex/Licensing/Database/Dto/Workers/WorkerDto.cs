/*
 * Database row shape for a worker in the Workers scheme. Unlike the model entities shown, it has
 * no serialize or deserialize code here; it only declares the fields.
 */
using Pulsar.Sql;
using System;

namespace Pulsar.Complex.Licensing.Database.Dto.Workers
{
    [DbTable("Workers")]
    public sealed class WorkerDto : WorkersDto
    {
        #region Constructors

        public WorkerDto()
        {
        }

        #endregion

        #region Members

        #region FirstName

        [DbField(nameof(FirstName))]
        public string FirstName { get; set; }

        #endregion

        #region LastName

        [DbField(nameof(LastName))]
        public string LastName { get; set; }

        #endregion

        #region PersonnelNumber

        [DbField(nameof(PersonnelNumber))]
        public string PersonnelNumber { get; set; }

        #endregion

        #region LoginId

        /// <summary>
        /// Stored as a bare Guid rather than a Login object, unlike the Customer model, which
        /// resolves its login reference.
        /// </summary>
        [DbField(nameof(LoginId))]
        public Guid LoginId { get; set; }

        #endregion

        #region UserType

        /// <summary>
        /// Kept as a raw int. No mapping to named values is done in this file.
        /// </summary>
        [DbField(nameof(UserType))]
        public int UserType { get; set; }

        #endregion

        #region Banned

        [DbField(nameof(Banned))]
        public bool Banned { get; set; }

        #endregion

        #endregion
    }
}
