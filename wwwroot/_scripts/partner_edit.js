// A partner (partner_edit.aspx, in the middle frame of the partners page): saved or deleted.
function SaveRecord() {
    WC.SaveRecord('partner');
}

function DeleteRecord() {
    WC.DeleteRecord({ cmd: 'delete', table: 'partner' });
}
