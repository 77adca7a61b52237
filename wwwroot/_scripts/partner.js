// Partners page (partner.aspx): the partners; one is edited in the middle frame.
$(document).ready(function () {
    xrmgrid.ListPage('get_grid_partner', 'partner_edit.aspx');
});
