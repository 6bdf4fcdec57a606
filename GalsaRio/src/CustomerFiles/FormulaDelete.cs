/*
 * Deletes one formula, and the rows tied to it, from a SQL Server database through a connection
 * this object owns. DeleteFormula opens the connection and reads the formula's color and product
 * IDs. It then deletes Base803 and Colorant rows by formula ID, and Color and REFLECTANCES rows by
 * color ID. ProductInfo and AvailableCansizes rows go by product ID only when another formula
 * shares that product. The Formula row is deleted last, and the connection is closed in a finally
 * block. The product checks count Formula rows, so they have to run while this formula's row still
 * exists.
 */
using System;
using System.Data.SqlClient;

namespace GalsaRio.CustomerFiles
{
    internal class FormulaDelete : IDisposable
    {
        /// <summary>
        /// Opened and closed by each DeleteFormula call and disposed by Dispose, so the connection
        /// passed in belongs to this object from then on.
        /// </summary>
        private readonly SqlConnection _connection;
        private readonly Guid _formulaID;

        public FormulaDelete(SqlConnection connection, Guid formulaID)
        {
            _connection = connection;
            _formulaID = formulaID;
        }

        public void DeleteFormula()
        {
            // SqlConnection.Open throws if the connection is already open, so the connection has
            // to be closed whenever DeleteFormula is called.
            _connection.Open();
            try
            {
                Guid colorID;
                Guid productID;
                // If no Formula row matches, reading its columns throws here, before any delete
                // runs; the finally block still closes the connection.
                GetFormulaRecord(out colorID, out productID);

                // Each delete runs as its own command with no transaction, so an exception part
                // way through leaves the earlier deletes in place.
                DeleteBase803();
                DeleteColor(colorID);
                DeleteReflectances(colorID);
                DeleteProduct(productID);
                // The Formula row has not been deleted yet, so this sees the same count that
                // DeleteProduct saw a moment before.
                if (!ProductUsedByAnotherFormula(productID))
                    DeleteAvailableCanSizes(productID);
                DeleteColorant();
                var deleteFormulaCommand = new SqlCommand("Delete from Formula where FormulaID = @FormulaID", _connection);
                deleteFormulaCommand.Parameters.AddWithValue("FormulaID", _formulaID);
                deleteFormulaCommand.ExecuteNonQuery();
            }
            finally
            {
                _connection.Close();
            }
        }

        private void DeleteReflectances(Guid colorID)
        {
            var deleteReflectancesCommand = new SqlCommand("Delete from REFLECTANCES where ColorID = @ColorID", _connection);
            deleteReflectancesCommand.Parameters.AddWithValue("ColorID", colorID);
            deleteReflectancesCommand.ExecuteNonQuery();
        }

        private void DeleteAvailableCanSizes(Guid prodductID)
        {
            var deleteProductSizesCommand = new SqlCommand("Delete from AvailableCansizes where ProductID = @ProductID", _connection);
            deleteProductSizesCommand.Parameters.AddWithValue("ProductID", prodductID);
            deleteProductSizesCommand.ExecuteNonQuery();
        }

        private void DeleteBase803()
        {
            var deleteBase803Command = new SqlCommand("Delete from Base803 where FormulaID = @FormulaID", _connection);
            deleteBase803Command.Parameters.AddWithValue("FormulaID", _formulaID);
            deleteBase803Command.ExecuteNonQuery();
        }

        private void DeleteColorant()
        {
            var deleteColorantInfoCommand = new SqlCommand("Delete from Colorant where FormulaID = @FormulaID", _connection);
            deleteColorantInfoCommand.Parameters.AddWithValue("FormulaID", _formulaID);
            deleteColorantInfoCommand.ExecuteNonQuery();
        }

        private void DeleteProduct(Guid productID)
        {
            bool productUsedByAnotherFormula = ProductUsedByAnotherFormula(productID);
            if (productUsedByAnotherFormula == false)
            {
                var deleteProductInfoCommand = new SqlCommand("Delete from ProductInfo where ProductID = @ProductID", _connection);
                deleteProductInfoCommand.Parameters.AddWithValue("ProductID", productID);
                deleteProductInfoCommand.ExecuteNonQuery();
            }
        }

        private bool ProductUsedByAnotherFormula(Guid productId)
        {
            var checkProductUsedCommand = new SqlCommand("Select Count(*) from FORMULA where ProductId = @ProductId", _connection);

            checkProductUsedCommand.Parameters.AddWithValue("ProductId", productId);

            // The count includes the formula being deleted, so only a value of 2 or more means
            // another formula uses the product; a count of 1 returns false, and the product rows
            // are deleted.
            return (int) checkProductUsedCommand.ExecuteScalar() > 1;
        }

        private void DeleteColor(Guid colorID)
        {
            var deleteColorCommand = new SqlCommand("Delete from Color where COLORID = @ColorID", _connection);
            deleteColorCommand.Parameters.AddWithValue("ColorID", colorID);
            deleteColorCommand.ExecuteNonQuery();
        }


        private void GetFormulaRecord(out Guid colorID, out Guid productID)
        {
            var getFormulaCommand = new SqlCommand("Select ColorID, ProductID from Formula where FORMULAID = @FORMULAID", _connection);
            getFormulaCommand.Parameters.AddWithValue("FORMULAID", _formulaID);
            // The ColorID and ProductID columns must both be non-null, because GetGuid cannot read
            // a database null.
            SqlDataReader dr = getFormulaCommand.ExecuteReader();
            dr.Read();
            colorID = dr.GetGuid(0);
            productID = dr.GetGuid(1);
            // The reader must be closed before the next command runs on this same connection, or
            // that command cannot execute while the reader is open.
            dr.Close();
        }


        /// <summary>
        /// Disposes the connection that the constructor received, so a caller must not go on using
        /// that connection afterwards.
        /// </summary>
        public void Dispose()
        {
            _connection.Dispose();
        }
    }
}
